/*
 * Lists the full paths of the C# projects named in a Visual Studio solution file, in the order the
 * file lists them.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Wellarex.Utils
{
    class ProjectUtils
    {
        /// <summary>
        /// Full paths of the .csproj entries of the solution's Project(...) = "Name", "path", ... lines.
        /// </summary>
        public static List<string> getProjects(string solutionPath)
        {
            List<string> projects = new List<string>();
            string solutionFolder = Path.GetDirectoryName(Path.GetFullPath(solutionPath));
            // Group 1 takes the second quoted value, and only when it ends in .csproj, so solution
            // folders and other project kinds are skipped.
            Regex projectLine = new Regex("^Project\\(\"[^\"]*\"\\)\\s*=\\s*\"[^\"]*\"\\s*,\\s*\"([^\"]*\\.csproj)\"");
            foreach (string line in File.ReadAllLines(solutionPath))
            {
                Match match = projectLine.Match(line.Trim());
                if (match.Success)
                {
                    // Backslashes become the platform's separator before the path is resolved
                    // against the solution's folder.
                    string path = match.Groups[1].Value.Replace('\\', Path.DirectorySeparatorChar);
                    projects.Add(Path.GetFullPath(Path.Combine(solutionFolder, path)));
                }
            }
            return projects;
        }
    }
}
