/*
 * Runs the analysis for a list of project paths and writes the results in the format chosen on the
 * command line. executeAsync picks the XML or CSV path from inputCommand.exportMode. Both paths
 * stop the process when the list is empty, analyze the projects through AnalyzeProjects with the
 * shared AppManager, and send a solution summary through Spooler. They then call
 * checkLimitedFunctionality and hand the analyzed projects to an exporter. XML is configured as
 * one file at exportFileName, and CSV as output into exportFolderPath with one-file mode off.
 */
using Wellarex.BE;
using Wellarex.BE.Export;
using Utils = Wellarex.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RenvaRex
{
    class SolutionMode
    {
        /// <summary>
        /// Parsed settings. Only exportMode, exportFileName, exportFolderPath and the two source
        /// paths are read here.
        /// </summary>
        private InputCommand inputCommand;
        /// <summary>
        /// Passed to AnalyzeProjects and read for the solution name placed in the summary.
        /// </summary>
        private AppManager appManager;

        public SolutionMode(InputCommand command, AppManager appMgr)
        {
            inputCommand = command;
            appManager = appMgr;
        }

        /// <summary>
        /// Any value other than XML, including CSV, takes the CSV path.
        /// </summary>
        internal void executeAsync(List<string> prjList)
        {
            switch (inputCommand.exportMode)
            {
                case ExportMode.XML:
                    analyzeSolutionExportXML(prjList);
                    break;

                case ExportMode.CSV:
                default:
                    analyzeSolutionExportCSVAsync(prjList);                    
                    break;
            }        
        }

        private void analyzeSolutionExportXML(List<string> prjList)
        {
            Utils.Logger.getInstance().log("RenvaRex - Export XML - Start");

            // An empty list exits with code 1 before any analysis, summary or export happens.
            if (prjList.Count <= 0)
            {
                Utils.Logger.getInstance().log("RenvaRex - The application could not find any project to analyze; kindly check the input parameters");
                System.Console.Out.WriteLine("The application could not find any project to analyze; kindly check the input parameters.");
                System.Environment.Exit(1);
            }

            // The steps run in a fixed order on one AnalyzeProjects instance: analyze, read its
            // summary list, send the summary, call checkLimitedFunctionality, then export the
            // analyzed projects.
            AnalyzeProjects analysis = new AnalyzeProjects(appManager);
            var analyzedProjectList = analysis.analyzeAsync(prjList);
            var summaryList = analysis.getSummaryList();
            AnalyzedSolutionSummary analyzedSolutionSummary = new AnalyzedSolutionSummary(appManager.SolutionName, summaryList);
            sendAnalysisSummary(analyzedSolutionSummary);
            analysis.checkLimitedFunctionality();
            exportXML(analyzedProjectList);

            Utils.Logger.getInstance().log("RenvaRex - Export XML - End");
        }

        private void exportXML(List<AnalyzedProject> analyzedProjectList)
        {
            getSolutionName();
            ObservableCollection<Projects> projList = new ObservableCollection<Projects>();
            foreach (var prj in analyzedProjectList)
            {
                // Referenced projects are left out of the project list given to the exporter, but
                // analyzedProjectList still carries them, unfiltered, as AnalyzedProjectList.
                if (prj.GetProject().IsReferencedProject)
                {
                    continue;
                }
                projList.Add(new Projects(prj.ProjectName));
            }

            // Every listed project is marked checked, so the export receives the whole filtered
            // list as selected.
            foreach (var prj in projList)
            {
                prj.IsChecked = true;
            }

            try
            {
                // One-file XML export. FolderPath and SolutionName are null, and the target comes
                // only from exportFileName, which determineExportPath has confirmed is not a
                // folder and has an existing parent.
                IExport export = new ExportToXML(Utils.TelemetrySource.Console);
                ExportProperties exportProperties = new ExportProperties();
                exportProperties.Sender = null;
                exportProperties.ProjectList = projList;
                exportProperties.FolderPath = null;
                exportProperties.AnalyzedProjectList = analyzedProjectList;
                exportProperties.IsExportToOneFile = true;
                exportProperties.SolutionName = null;
                exportProperties.ExportFileName = inputCommand.exportFileName;
                export.Export(exportProperties);
            }
            catch (Exception ex)
            {
                System.Console.Out.WriteLine("Exception occurred while exporting results!!" + ex.Message);
                Utils.Logger.getInstance().log("RenvaRex - Exception occurred while exporting results!!" + ex.Message);
                System.Environment.Exit(1);
            }
        }

        private void analyzeSolutionExportCSVAsync(List<string> prjList)
        {
            Utils.Logger.getInstance().log("RenvaRex - Export CSV - Start");

            if (prjList.Count <= 0)
            {
                Utils.Logger.getInstance().log("RenvaRex - The application could not find any project to analyze; kindly check the input parameters");
                System.Console.Out.WriteLine("The application could not find any project to analyze; kindly check the input parameters.");
                System.Environment.Exit(1);
            }

            AnalyzeProjects analysis = new AnalyzeProjects(appManager);
            var analyzedProjectList = analysis.analyzeAsync(prjList);
            var summaryList = analysis.getSummaryList();
            AnalyzedSolutionSummary analyzedSolutionSummary = new AnalyzedSolutionSummary(appManager.SolutionName, summaryList);
            sendAnalysisSummary(analyzedSolutionSummary);
            analysis.checkLimitedFunctionality();
            exportCSV(analyzedProjectList);

            Utils.Logger.getInstance().log("RenvaRex - Export CSV - End");
        }

        /// <summary>
        /// A null summary is skipped; otherwise a new Spooler sends it tagged with the console
        /// telemetry source.
        /// </summary>
        private void sendAnalysisSummary(AnalyzedSolutionSummary solutionSummary)
        {
            if (solutionSummary == null)
            {
                return;
            }
            Spooler spooler = new Spooler();
            spooler.SendAnalysisSummary(solutionSummary, Utils.TelemetrySource.Console);
        }

        private void exportCSV(List<AnalyzedProject> analyzedProjectList)
        {
            getSolutionName();
            ObservableCollection<Projects> projList = new ObservableCollection<Projects>();
            foreach (var prj in analyzedProjectList)
            {
                if (prj.GetProject().IsReferencedProject)
                {
                    continue;
                }
                projList.Add(new Projects(prj.ProjectName));
            }

            foreach (var prj in projList)
            {
                prj.IsChecked = true;
            }

            try
            {
                // CSV export writes into exportFolderPath, which has already been checked to
                // exist, with one-file mode off and no file name.
                IExport export = new ExportToCSV(Utils.TelemetrySource.Console);
                ExportProperties exportProperties = new ExportProperties();
                exportProperties.Sender = null;
                exportProperties.ProjectList = projList;
                exportProperties.FolderPath = inputCommand.exportFolderPath;
                exportProperties.AnalyzedProjectList = analyzedProjectList;
                exportProperties.IsExportToOneFile = false;
                exportProperties.SolutionName = null;
                exportProperties.ExportFileName = null;
                export.Export(exportProperties);                
            }
            catch (Exception ex)
            {
                System.Console.Out.WriteLine("Exception occurred while exporting results!!" + ex.Message);
                // The failure is logged as an error with the console telemetry source, and the
                // target folder path is logged on its own line to help trace the failing path.
                Utils.Logger.getInstance().log("RenvaRex - Exception occurred while exporting results!!" + ex.Message, Utils.LogMsgType.ERROR, "", Utils.TelemetrySource.Console);
                Utils.Logger.getInstance().log(inputCommand.exportFolderPath);
                System.Environment.Exit(1);
            }
        }


        /// <summary>
        /// In solution mode solutionPath is set. In batch mode only batchFilePath is set, because
        /// InputArgs never assigns solutionPath there and InputCommand leaves it null, so the name
        /// falls back to the batch file path.
        /// </summary>
        private string getSolutionName()
        {
            if (inputCommand.solutionPath == null)
            {
                return getSolutionNameFromPath(inputCommand.batchFilePath);
            }
            return getSolutionNameFromPath(inputCommand.solutionPath);            
        }

        private string getSolutionNameFromPath(string solutionPath)
        {
            if (solutionPath == null)
            {
                return null;
            }

            // Example: for C:\src\App.sln, start is the last backslash and name is "\App.sln" (8
            // characters). Substring(1, 3) then returns "App", dropping the backslash and the last
            // four characters. A path with no backslash is returned whole.
            int start = solutionPath.LastIndexOf("\\");
            if (start < 0)
            {
                return solutionPath;
            }

            string name = solutionPath.Substring(start);
            return name.Substring(1, name.Length - 5);
        }
    }
}
