using System.Collections.Generic;
using System.Linq;

namespace SourceModel
{
    /// <summary>
    /// The projects of one analysis; the second pass looks types up across all of them.
    /// </summary>
    class SM_ProjectList
    {
        private List<SM_Project> projects = new List<SM_Project>();

        public SM_Project CreateProject(string path)
        {
            SM_Project project = new SM_Project(path, this);
            projects.Add(project);
            return project;
        }

        public void RemoveProject(SM_Project project)
        {
            projects.Remove(project);
        }

        internal Dictionary<string, List<SM_Type>> GetTypesByName()
        {
            return projects.SelectMany(p => p.GetAllNamespaces()).SelectMany(n => n.GetAllTypes())
                .GroupBy(t => t.Name).ToDictionary(g => g.Key, g => g.ToList());
        }
    }
}
