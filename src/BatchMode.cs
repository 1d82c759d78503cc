/*
 * Runs the batch path of the console tool: either plain analysis of a project list, or trend
 * analysis over several versions. Trend analysis starts from either a list of solutions or a git
 * repository. For git, it checks the inputs, optionally picks commits from git log through a
 * generated bash script, copies the repository into an emptied temp folder and hands the versions
 * to TrendAnalysisProjects. Both trend paths then compute metrics and smells for every project of
 * every unit, apply the trial line limit to the summed size, export CSV files and send a summary.
 * Input and I/O failures print a message and exit the process with code 1.
 */
using Wellarex.BE;
using Wellarex.BE.Export;
using Wellarex.BE.TrendAnalysis;
using Wellarex.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Wellarex.BE.Licensing;

namespace RenvaRex
{
    class BatchMode
    {
        private InputCommand inputCommand;
        private AppManager appManager;
        private BatchOptions batchOptions;

        /// <summary>
        /// Shared minimum for the auto-choose count, the number of git versions and the number of
        /// solutions.
        /// </summary>
        readonly int MIN_TREND_VERSIONS = 2;

        public BatchMode(InputCommand inputCommand, AppManager appManager, BatchOptions batchOptions)
        {
            this.inputCommand = inputCommand;
            this.appManager = appManager;
            this.batchOptions = batchOptions;
        }

        internal void executeAsync()
        {
            // A non-null gitRepoPath selects git-based trend analysis; without it the trend is
            // built from solutionList.
            if (!inputCommand.isTrendAnalysis)
            {
                SolutionMode solutionMode = new SolutionMode(inputCommand, appManager);
                solutionMode.executeAsync(batchOptions.projectPathList);
            }
            else
            {
                if (batchOptions.gitRepoPath != null)
                {
                    executeGitTrendMode();
                }
                else
                {
                    executeTrendMode();
                }
            }
        }

        private void executeGitTrendMode()
        {
            Logger.getInstance().log("RenvaRex - Git Trend analysis Export CSV - Start");
            verifyInputs();
            // Versions given explicitly are used as they are. Only an empty list triggers
            // automatic selection, which does nothing outside auto-choose mode, so an empty list
            // without that mode ends at the next check.
            if (batchOptions.versionList.Count == 0)
            {
                retrieveGitVersionsToAnalyze();
            }

            if (batchOptions.versionList.Count == 0)
            {
                Logger.getInstance().log("RenvaRex - Could not retrieve git repo versions to analyze");
                System.Console.Out.WriteLine("Could not retrieve git repo versions to analyze");
                Environment.Exit(1);
            }

            // The emptied temp folder receives a copy of the repository; its path is then passed
            // to the trend analysis together with the version list.
            copyRepoToTempLocation();
            executeGitTrendModeWithProjects();
            Logger.getInstance().log("RenvaRex - Git Trend analysis Export CSV - End");
        }

        private void verifyInputs()
        {
            // Checks run in a fixed order and the first failure exits, so only one problem is
            // reported per run.
            if (!Directory.Exists(batchOptions.gitRepoPath))
            {
                Logger.getInstance().log("RenvaRex - The specified git repo path does not exist");
                System.Console.Out.WriteLine("The specified git repo path does not exist");
                Environment.Exit(1);
            }

            if (batchOptions.tempFolderPath == null)
            {
                Logger.getInstance().log("RenvaRex - The temp folder path is not specified");
                System.Console.Out.WriteLine("The temp folder path is not specified");
                Environment.Exit(1);
            }

            // Null is tested apart from existence, so a missing option and a wrong path give
            // different messages.
            if (batchOptions.gitBashPath == null)
            {
                Logger.getInstance().log("RenvaRex - The git bash path is not specified");
                System.Console.Out.WriteLine("The git bash path is not specified");
                Environment.Exit(1);
            }

            if (!File.Exists(batchOptions.gitBashPath))
            {
                Logger.getInstance().log("RenvaRex - The specified git bash path is not correct");
                System.Console.Out.WriteLine("The specified git bash path is not correct");
                Environment.Exit(1);
            }
        }

        private void retrieveGitVersionsToAnalyze()
        {
            if (!batchOptions.IsAutoChooseVersionsMode)
            {
                return;
            }

            // At least two versions are needed to form a trend; e.g. a value of 1 exits here
            // before git is called.
            if (batchOptions.autoChooseVersions < MIN_TREND_VERSIONS)
            {
                Logger.getInstance().log("RenvaRex - [Auto choose versions] parameter cannot be less than two");
                System.Console.Out.WriteLine("[Auto choose versions] parameter cannot be less than two");
                Environment.Exit(1);
            }

            string[] allVersions = getAllVersions();
            chooseVersions(allVersions);            
        }

        private string[] getAllVersions()
        {
            // The script and the commit log are written into the repository folder itself and stay
            // there, so the later copy to the temp folder includes them.
            string scriptFilePath = batchOptions.gitRepoPath + "\\temp.sh";
            // Truncates any earlier script so that the lines appended below form the whole file.
            File.WriteAllText(scriptFilePath, "");
            StreamWriter sw = File.AppendText(scriptFilePath);
            sw.WriteLine("#!/bin/bash");            
            // The path is converted to forward slashes and single-quoted for bash, because the
            // script runs under the git bash executable.
            sw.WriteLine("cd " + quoteForBash(batchOptions.gitRepoPath.Replace('\\', '/')));
            string logFilePath = (batchOptions.gitRepoPath + "\\log.txt").Replace('\\', '/');
            Logger.getInstance().log("RenvaRex - writing to log file:" + logFilePath);
            // %H prints one full commit hash per line, newest first, and the output is redirected
            // into log.txt.
            sw.WriteLine("git log --pretty=format:\"%H\">" + quoteForBash(logFilePath)); // retrieve the commit versions
            sw.Close();

            // The script path is double-quoted so that a repository path containing spaces reaches
            // bash as one argument.
            string argument = "\"" + scriptFilePath + "\"";
            using Process proc = new Process
            {
                StartInfo =
                {
                    Arguments = argument,
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    FileName = batchOptions.gitBashPath,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                }
            };
            proc.Start();
            // Waits for the script to finish so that log.txt is complete before it is read.
            proc.WaitForExit();
            // Each entry is one hash and may keep surrounding whitespace, which chooseVersions
            // trims.
            return File.ReadAllText(logFilePath).Split('\n'); //separated by new line
        }

        private static string quoteForBash(string value)
        {
            // Wraps the value in single quotes and turns each embedded quote into '\'' (close,
            // escaped quote, reopen); e.g. it's becomes 'it'\''s'.
            return "'" + value.Replace("'", "'\\''") + "'";
        }

        private void chooseVersions(string[] versions)
        {
            // When there are no more commits than requested, every commit is taken.
            if (versions.Length <= batchOptions.autoChooseVersions)
            {
                foreach (string ver in versions)
                {
                    batchOptions.versionList.Add(ver.Trim());
                }
            }            
            else
            {
                // Picks evenly spaced indices, starting from the newest commit. With 10 commits
                // and 4 wanted, step = 9 / 3 = 3, giving indices 0, 3, 6 and 9. With 11 commits
                // the step is still 3, so index 10, the oldest, is left out. Because the list is
                // longer than the count, step is at least 1, and the last index (count - 1) * step
                // never passes the end.
                int step = (versions.Length - 1) / (batchOptions.autoChooseVersions - 1);
                for (int i = 0; i < batchOptions.autoChooseVersions; i++)
                {
                    batchOptions.versionList.Add(versions[i * step].Trim());
                }
            }
            // After this, versionList runs from oldest to newest, which is the order the trend
            // analysis receives.
            batchOptions.versionList.Reverse(); //reverse the order (git log prints it in reverse)
        }

        private void copyRepoToTempLocation()
        {
            // Clearing comes first; a run with fewer than two versions, e.g. auto-choose on a
            // repository with a single commit, exits only after that.
            clearTempFolder();
            if (batchOptions.versionList.Count < MIN_TREND_VERSIONS)
            {
                Logger.getInstance().log("RenvaRex - Number of selected versions are less than two. Could not perform trend analysis.");
                System.Console.Out.WriteLine("Number of selected versions are less than two. Could not perform trend analysis.");
                Environment.Exit(1);
            }

            Logger.getInstance().log("RenvaRex - Copying the specified git repo in the temp folder");
            System.Console.Out.WriteLine("Copying the specified git repo in the temp folder..");
            DirectoryInfo temp = new DirectoryInfo(batchOptions.tempFolderPath);
            DirectoryInfo repo = new DirectoryInfo(batchOptions.gitRepoPath);
            // Recursive copy that overwrites existing files and skips build output folders and
            // hidden folders other than .git.
            CopyAll(repo, temp);
        }

        /// <summary>
        /// clear files from the specified temp folder
        /// </summary>
        private void clearTempFolder()
        {
            Logger.getInstance().log("RenvaRex - Deleting temp folder contents");
            System.Console.Out.WriteLine("Deleting temp folder contents..");
            try
            {
                // Recursive delete followed by create leaves an empty folder whatever it held
                // before; any failure here, not only I/O errors, exits.
                if (Directory.Exists(batchOptions.tempFolderPath))
                    Directory.Delete(batchOptions.tempFolderPath, true);
                Directory.CreateDirectory(batchOptions.tempFolderPath);                
            }
            catch (IOException iox)
            {
                Logger.getInstance().log("RenvaRex - Exception occurred while deleting temp folder contents" + iox.Message);
                System.Console.Out.WriteLine("Exception occurred while deleting temp folder contents" + iox.Message);
                Environment.Exit(1);
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.getInstance().log("RenvaRex - UnauthorizedAccessException occurred while deleting temp folder contents" + ex.Message);
                System.Console.Out.WriteLine("UnauthorizedAccessException occurred while deleting temp folder contents" + ex.Message);
                Environment.Exit(1);
            }
            catch (Exception ex)
            {
                Logger.getInstance().log("RenvaRex - Exception occurred while deleting temp folder contents" + ex.Message);
                System.Console.Out.WriteLine("Exception occurred while deleting temp folder contents" + ex.Message);
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Copy git repo contents to clear temp folder
        /// </summary>
        public void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            try
            {
                Directory.CreateDirectory(target.FullName);

                foreach (FileInfo fi in source.GetFiles())
                {
                    fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
                }

                foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                {                    
                    // Folders whose names start with a dot are skipped, except .git, so the copy
                    // keeps the repository data; e.g. .vs is skipped while .git is copied.
                    if (!diSourceSubDir.Name.StartsWith(".") || diSourceSubDir.Name.Equals(".git"))
                    {
                        // Folders named exactly bin, obj, Debug or Release are skipped at every
                        // depth, with case-sensitive matching.
                        if (!diSourceSubDir.Name.Equals("bin") && !diSourceSubDir.Name.Equals("obj")
                     && !diSourceSubDir.Name.Equals("Debug") && !diSourceSubDir.Name.Equals("Release"))
                        {
                            DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                            CopyAll(diSourceSubDir, nextTargetSubDir);
                        }
                    }                    
                }
            }
            catch(Exception e)
            {
                // A partial copy would give wrong trend results, so a copy failure ends the run.
                Logger.getInstance().log("RenvaRex - Exception occurred while copying git repo to temp folder" + e.Message, LogMsgType.ERROR, "", TelemetrySource.RENVAREX);
                System.Console.Out.WriteLine("Exception occurred while copying git repo to temp folder" + e.Message);
                Environment.Exit(1);
            }
        }

        private void executeGitTrendModeWithProjects()
        {
            Logger.getInstance().log("RenvaRex - Analyzing projects in the specified versions");
            System.Console.Out.WriteLine("Analyzing projects in the specified versions..");
            TrendAnalysisProjects trendAnalysisProjects = new TrendAnalysisProjects();
            // Passes the chosen versions together with the temp copy and the git bash path; the
            // exempt projects are handed on as given.
            List<TrendAnalysisUnit> trendUnitList = trendAnalysisProjects.analyzeProjects_trend(null, batchOptions.versionList, batchOptions.tempFolderPath, batchOptions.gitBashPath, batchOptions.exemptProjectList);
            analyzeAndExportTrend(trendUnitList);
            // The summary total is the sum over all units, so code present in several versions is
            // counted once per version.
            double LOC = 0;

            foreach (TrendAnalysisUnit unit in trendUnitList)
            {
                LOC += unit.TotalLoc;
            }

            sendAnalysisSummary(trendUnitList, LOC);
        }

        private void analyzeAndExportTrend(List<TrendAnalysisUnit> trendUnitList)
        {
            foreach (TrendAnalysisUnit unit in trendUnitList)
            {
                // Unlike AnalyzeProjects, this path analyzes every project of each unit and also
                // computes hotspots.
                foreach (AnalyzedProject analyzedProject in unit.AnalyzedProjectList)
                {
                    analyzedProject.ComputeMetrics();
                    analyzedProject.DetectDesignSmells();
                    analyzedProject.DetectImplSmells();
                    analyzedProject.ComputeHotspots();
                    analyzedProject.DetectArchSmells(analyzedProject.ProjectName);
                }
            }

            // Trend information is built only after every unit has its metrics and smells.
            TrendAnalyzer trendAnalyzer = new TrendAnalyzer(trendUnitList);
            trendAnalyzer.PopulateTrendAnalysisInfo();

            // The trial limit applies to lines summed across all versions, after the analysis but
            // before export; e.g. three versions of 20000 lines give 60000, which exceeds 50000 on
            // a trial license.
            if (IsLicenseRestrictionsApplicableTrend(trendUnitList))
            {
                System.Console.Out.WriteLine(AppConstants.LIMITED_FUNCTIONALITY_TRIAL);
                Logger.getInstance().log("RenvaRex - " + AppConstants.LIMITED_FUNCTIONALITY_TRIAL, LogMsgType.WARNING, "", TelemetrySource.RENVAREX);
                Environment.Exit(1);
            }

            Logger.getInstance().log("RenvaRex - Exporting analysis results");
            System.Console.Out.WriteLine("Exporting analysis results..");
            trendExportCSV(trendUnitList);
        }

        private void sendAnalysisSummary(List<TrendAnalysisUnit> trendUnitList, double LOC)
        {
            // A null list sends nothing.
            if (trendUnitList == null)
            {
                return;
            }

            Spooler spooler = new Spooler();
            spooler.SendTrendAnalysisSummary(trendUnitList, LOC, TelemetrySource.RENVAREX);
        }

        private bool IsLicenseRestrictionsApplicableTrend(List<TrendAnalysisUnit> dtoList)
        {
            double LOC = 0;
            foreach (TrendAnalysisUnit trendAnalysisDTO in dtoList)
            {
                LOC += trendAnalysisDTO.TotalLoc;
            }

            if (appManager.LicenseType.Equals(LicenseType.TRIAL) && LOC > AppConstants.MAX_TRIAL_LOC)
            {
                return true;
            }

            return false;
        }

        private void trendExportCSV(List<TrendAnalysisUnit> trendUnitList)
        {
            try
            {
                ExportToCSV exportToCSV = new ExportToCSV(TelemetrySource.RENVAREX);
                ExportProperties exportProperties = new ExportProperties();
                // Only the output folder and the trend units are set; the single-run fields stay
                // null, and results go to separate files rather than one.
                exportProperties.Sender = null;
                exportProperties.ProjectList = null;
                exportProperties.FolderPath = inputCommand.exportFolderPath;
                exportProperties.AnalyzedProjectList = null;
                exportProperties.IsExportToOneFile = false;
                exportProperties.SolutionName = null;
                exportProperties.ExportFileName = null;
                exportProperties.TrendAnalysisUnitList = trendUnitList;
                exportToCSV.Export(exportProperties);
            }
            catch (Exception ex)
            {
                System.Console.Out.WriteLine("Exception occurred while exporting results!!" + ex.Message);
                Logger.getInstance().log("RenvaRex - Exception occurred while exporting results!!" + ex.Message, LogMsgType.ERROR, "", TelemetrySource.RENVAREX);
                Logger.getInstance().log(inputCommand.exportFolderPath);
                Environment.Exit(1);
            }
        }

        private void executeTrendMode()
        {
            Logger.getInstance().log("RenvaRex - Trend analysis Export CSV - Start");
            TrendAnalysisProjects trendAnalysisProjects = new TrendAnalysisProjects();
            // An empty list and a single solution get separate messages; both cases exit with code
            // 1.
            if (batchOptions.solutionList.Count <= 0)
            {
                Logger.getInstance().log(
                    "RenvaRex - The application could not find any project to analyze; kindly check the input parameters");
                System.Console.Out.WriteLine(
                    "The application could not find any project to analyze; kindly check the input parameters.");
                Environment.Exit(1);
            }

            if (batchOptions.solutionList.Count < MIN_TREND_VERSIONS)
            {
                Logger.getInstance().log(
                    "RenvaRex - Number of specified solutions are less than two. Could not perform trend analysis.");
                System.Console.Out.WriteLine(
                    "Number of specified solutions are less than two. Could not perform trend analysis.");
                Environment.Exit(1);
            }

            // This overload takes the solution list instead of git versions, so no temp copy is
            // made on this path.
            List<TrendAnalysisUnit> trendUnitList = trendAnalysisProjects.analyzeProjects_trend(null, batchOptions.solutionList, batchOptions.exemptProjectList);

            analyzeAndExportTrend(trendUnitList);
            double LOC = 0;

            foreach (TrendAnalysisUnit unit in trendUnitList)
            {
                LOC += unit.TotalLoc;
            }

            sendAnalysisSummary(trendUnitList, LOC);
            Logger.getInstance().log("RenvaRex - Trend analysis Export CSV - End");
        }
    }
}
