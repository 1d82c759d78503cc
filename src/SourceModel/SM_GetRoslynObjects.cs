/*
 * Walks project references breadth-first from projectPath, expanding each path once so reference
 * cycles end. It collects the paths that are neither one of the given projects nor one of their
 * direct references, in the order they are first reached.
 */
using System.Collections.Generic;
using System.Linq;

namespace SourceModel
{
    class SM_GetRoslynObjects
    {
        /// <summary>
        /// The projects that projectPath reaches through references of references, leaving out the
        /// given projects and the projects they reference directly.
        /// </summary>
        public List<string> GetReferencedProjectsWithProjectName(string projectPath, List<SM_Project> projects)
        {
            HashSet<string> known = new HashSet<string>(projects.Select(p => p.GetProjectPath()).Concat(projects.SelectMany(p => p.GetReferencedProjectList())));
            HashSet<string> visited = new HashSet<string>();
            List<string> reached = new List<string>();
            Queue<string> queue = new Queue<string>(SM_Project.ReadProjectReferences(projectPath));
            while (queue.Count > 0)
            {
                string path = queue.Dequeue();
                // Add returns false for a path already dequeued, so a path reached twice is
                // neither reported nor expanded again.
                if (!visited.Add(path))
                {
                    continue;
                }
                if (!known.Contains(path))
                {
                    reached.Add(path);
                }
                foreach (string next in SM_Project.ReadProjectReferences(path))
                {
                    queue.Enqueue(next);
                }
            }
            return reached;
        }
    }
}
