using System.Collections.Generic;
using System.Linq;

namespace Wellarex.BE.TrendAnalysis
{
    /// <summary>
    /// A version and path of a solution, from [Solutions for trend analysis].
    /// </summary>
    class SelectedSolution
    {
        public string Version { get; set; }
        public string Path { get; set; }
    }

    class SelectedProjects
    {
    }

    /// <summary>
    /// One version of a trend analysis: its analysed projects and the counts that TrendAnalyzer
    /// fills.
    /// </summary>
    class TrendAnalysisUnit
    {
        public string Version { get; set; }
        public List<AnalyzedProject> AnalyzedProjectList { get; set; } = new List<AnalyzedProject>();

        public int TotalLoc
        {
            get { return AnalyzedProjectList.Sum(p => p.GetProject().GetLoc()); }
        }

        public int DesignSmellCount { get; set; }
        public int ImplSmellCount { get; set; }
        public int ArchSmellCount { get; set; }
        public int SmellsIntroduced { get; set; }
        public int SmellsRemoved { get; set; }
    }
}
