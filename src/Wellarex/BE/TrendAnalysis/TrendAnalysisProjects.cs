using RenvaRex;
using SourceModel;
using Wellarex.Utils;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Wellarex.BE.TrendAnalysis
{
    /// <summary>
    /// Loads and models the projects of each version of a trend analysis. Metrics and smells are
    /// computed by the caller.
    /// </summary>
    class TrendAnalysisProjects
    {
        /// <summary>
        /// A unit per solution, with the projects of its .sln.
        /// </summary>
        public List<TrendAnalysisUnit> analyzeProjects_trend(object sender, List<SelectedSolution> solutions, List<string> exemptProjects)
        {
            return solutions.Select(s => analyzeUnit(s.Version, ProjectUtils.getProjects(s.Path), exemptProjects)).ToList();
        }

        /// <summary>
        /// A unit per version, in the given order: the version is checked out in the temp folder
        /// by git, run through the program at gitBashPath, then every project below it is taken.
        /// </summary>
        public List<TrendAnalysisUnit> analyzeProjects_trend(object sender, List<string> versions, string tempFolder, string gitBashPath, List<string> exemptProjects)
        {
            List<TrendAnalysisUnit> units = new List<TrendAnalysisUnit>();
            foreach (string version in versions)
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(gitBashPath) { WorkingDirectory = tempFolder, UseShellExecute = false };
                startInfo.ArgumentList.Add("-c");
                startInfo.ArgumentList.Add("git checkout -q -f " + version);
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                }
                List<string> projectPaths = Directory.GetFiles(tempFolder, "*.csproj", SearchOption.AllDirectories)
                    .Where(p => !SM_Project.IsBuildOutput(tempFolder, p)).OrderBy(p => p).ToList();
                units.Add(analyzeUnit(version, projectPaths, exemptProjects));
            }
            return units;
        }

        private TrendAnalysisUnit analyzeUnit(string version, List<string> projectPaths, List<string> exemptProjects)
        {
            Logger.getInstance().log("TrendAnalysis - Analyzing version " + version);
            SM_ProjectList allProjectsList = new SM_ProjectList();
            List<SM_Project> projects = projectPaths.Where(p => !exemptProjects.Contains(Path.GetFileNameWithoutExtension(p)))
                .Select(p => AnalyzeProjects.analyzeProject(p, allProjectsList)).Where(p => p != null).ToList();
            foreach (SM_Project project in projects)
            {
                project.GenerateSourceModelSecondPass();
            }
            return new TrendAnalysisUnit
            {
                Version = version,
                AnalyzedProjectList = projects.Select(p => new AnalyzedProject(p, AnalyzeProjects.getClones(p))).ToList()
            };
        }
    }
}
