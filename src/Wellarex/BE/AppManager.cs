using Wellarex.BE.Licensing;

namespace Wellarex.BE
{
    /// <summary>
    /// What one run knows of itself: the solution or batch file it analyses and the licence type.
    /// </summary>
    class AppManager
    {
        public string SolutionName { get; set; }
        public string BatchFile { get; set; }
        public LicenseType LicenseType { get; set; }
    }

    /// <summary>
    /// A project offered for export; only checked projects are written.
    /// </summary>
    class Projects
    {
        public Projects(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public bool IsChecked { get; set; }
    }
}
