/*
 * Loads a list of project paths into source models, runs clone detection on each one, pulls in the
 * projects they reference, and then computes metrics and smells for the selected projects only.
 * analyzeAsync is the entry point. First analyzeProjectsAsync fills projectList and
 * analyzedProjectList, then prepareAnalyzedProjects works on that same list. These lists also feed
 * the trial size check and the per-project summaries, so checkLimitedFunctionality and
 * getSummaryList depend on analyzeAsync having run. Every project of one run is created in a
 * single SM_ProjectList, and a project that fails to load is removed from it and skipped.
 */
using WellarexCodeCloneDetector;
using Wellarex.BE;
using Wellarex.Utils;
using SourceModel;
using System;
using System.Collections.Generic;
using Wellarex.BE.Licensing;

namespace RenvaRex
{
    internal class AnalyzeProjects
    {
        /// <summary>
        /// Every project that loaded, in the order it was analyzed: selected projects first, then
        /// referenced ones. The already-selected check scans this list.
        /// </summary>
        private List<SM_Project> projectList;
        /// <summary>
        /// One entry per loaded project, in the same order as projectList; referenced projects get
        /// an empty clone list.
        /// </summary>
        private List<AnalyzedProject> analyzedProjectList;
        /// <summary>
        /// Supplies the license type and the solution or batch file name used by the trial check.
        /// </summary>
        private AppManager appManager;
        /// <summary>
        /// Rebuilt from scratch on every prepareProjectSummary call and then kept for
        /// getSummaryList; it holds only non-referenced projects.
        /// </summary>
        private List<AnalyzedProjectSummary> summaryList;

        public AnalyzeProjects(AppManager appManager)
        {
            this.appManager = appManager;
        }

        /// <summary>
        /// This method performs all the analysis operations.
        /// </summary>
        private void analyzeProjectsAsync(List<string> prjList)
        {
            Logger.getInstance().log("RenvaRex - Analyzing projects - Start");
            projectList = new List<SM_Project>();
            analyzedProjectList = new List<AnalyzedProject>();

            // One project list for the whole run, passed to every analyzeProject call for both
            // selected and referenced projects.
            SM_ProjectList allProjectsList = new SM_ProjectList();

            foreach (string project in prjList)
            {
                // A null result means loading failed; analyzeProject has already unregistered and
                // unloaded the project and printed the error.
                SM_Project projectSourceModel = analyzeProject(project, allProjectsList);
                if (projectSourceModel != null)
                {
                    projectList.Add(projectSourceModel);
                    // Clone detection runs only for projects in the input list, never for
                    // referenced ones.
                    List<CloneSet> cloneSetList = getClones(projectSourceModel);
                    AnalyzedProject analyzedProject = new AnalyzedProject(projectSourceModel, cloneSetList);
                    analyzedProjectList.Add(analyzedProject);
                    Logger.getInstance().log("RenvaRex - Analyzing projects - Adding analyzed project: " + projectSourceModel.Name);
                }
                else
                {
                    Logger.getInstance().log("RenvaRex - Analyzing projects - Could not analyze project: " + project);
                }
            }

            Logger.getInstance().log("Inferring the referenced projects and analyzing them");
            // Collected only after all selected projects are loaded, so their references can be
            // read. Only one level is followed: the references of referenced projects are never
            // collected.
            List<string> referencedProjectsList = getReferencedProjects();

            // An empty input list or a null first entry skips this second lookup; otherwise its
            // results, which receive the current projectList, are appended as returned.
            if (prjList.Count > 0 && prjList[0] != null)
            {
                SM_GetRoslynObjects roslynObjects = new SM_GetRoslynObjects();
                referencedProjectsList.AddRange(roslynObjects.GetReferencedProjectsWithProjectName(prjList[0], projectList));
            }

            Logger.getInstance().log("Analyzing referenced and dependent projects. Total such projects: " + referencedProjectsList.Count);

            foreach (string refProjectName in referencedProjectsList)
            {
                Logger.getInstance().log("Analyzing project " + refProjectName);
                SM_Project refProjectSourceModel = analyzeProject(refProjectName, allProjectsList);
                if (refProjectSourceModel != null)
                {
                    projectList.Add(refProjectSourceModel);
                    // Referenced projects join the model without clone detection, and the flag set
                    // below keeps them out of smells, metrics and summaries.
                    AnalyzedProject analyzedProject = new AnalyzedProject(refProjectSourceModel, new List<CloneSet>());
                    analyzedProjectList.Add(analyzedProject);
                    refProjectSourceModel.IsReferencedProject = true; //Mark the analyzed project as a referenced project
                }
            }

            // The second pass runs only after every selected and referenced project has completed
            // its first pass in the shared list.
            foreach (SM_Project project in projectList)
            {
                project.GenerateSourceModelSecondPass();
            }

            Logger.getInstance().log("RenvaRex - Analyzing projects - End");
        }

        internal List<AnalyzedProject> analyzeAsync(List<string> prjList)
        {
            // Order matters: prepareAnalyzedProjects works on the list that analyzeProjectsAsync
            // has just rebuilt.
            analyzeProjectsAsync(prjList);
            prepareAnalyzedProjects();
            return analyzedProjectList;
        }

        private List<string> getReferencedProjects()
        {
            List<string> referencedProjectsList = new List<string>();
            foreach (SM_Project project in projectList)
            {

                foreach (string prjPath in project.GetReferencedProjectList())
                {
                    // A path is skipped when it matches a loaded project's path or a path already
                    // queued here; e.g. two selected projects that reference the same path queue
                    // it once.
                    if (!isProjectAlreadySelected(projectList, prjPath) && !referencedProjectsList.Contains(prjPath)) //Adding new project path
                    {
                        referencedProjectsList.Add(prjPath);//Add the project path to the list of referenced projects
                    }
                }
            }
            return referencedProjectsList;
        }

        private bool isProjectAlreadySelected(List<SM_Project> projectList, string prjPath)
        {
            foreach (SM_Project selectedProject in projectList) //Project is already selected by the user, dont analyze it
            {
                // Plain string Equals is ordinal and case-sensitive, so paths that differ only in
                // case or separators count as different projects.
                if (selectedProject.GetProjectPath().Equals(prjPath))
                {
                    return true;
                }
            }
            return false;
        }

        internal static SM_Project analyzeProject(string prjName, SM_ProjectList allProjectList)
        {
            // CreateProject registers the project in the shared list before loading is tried,
            // which is why the failure path below must remove it again.
            SM_Project project = allProjectList.CreateProject(prjName);
            if (project.LoadProject())
            {
                // Only the first pass is built here; analyzeProjectsAsync runs
                // GenerateSourceModelSecondPass later, once all projects exist.
                project.GenerateSourceModel();
                return project;
            }

            // Failure path: unregister, unload, report to both console and log, and return null so
            // callers skip the project.
            allProjectList.RemoveProject(project);
            project.UnloadProject();
            System.Console.Out.WriteLine("The selected project " + prjName + " could not be analyzed.\n" + project.GetErrorMessage());
            Logger.getInstance().log("RenvaRex - The selected project " + prjName + " could not be analyzed.\n" + project.GetErrorMessage());
            return null;
        }

        /// <summary>
        /// Returns the list of clones in a project
        /// </summary>
        internal static List<CloneSet> getClones(SM_Project project)
        {
            int cloneIndex = 0;
            // One detector per project, configured with the stored duplicate threshold as read at
            // call time.
            WellarexCloneDetector cloneDetector = new WellarexCloneDetector(Wellarex.BE.Preferences.SmellThresholds.getInstance().getStoredSmellThresholdDTO().DUP_ABS_Threshold);

            foreach (SM_Namespace ns in project.GetAllNamespaces())
            {
                foreach (SM_Type t in ns.GetAllTypes())
                {
                    string typeDef = null;
                    // The processed flag lives on the source file, so only the first type met in
                    // each file passes its definition to the detector. Later types from that file
                    // leave typeDef null and are skipped. The flag stays set across calls.
                    if (!t.GetSourceFile().IsFileProcessedForCloneAnalysis())
                    {
                        typeDef = t.GetDefinition();
                        t.GetSourceFile().SetIsFileProcessedForCloneAnalysis();
                    }

                    if (typeDef != null)
                        cloneDetector.setData(t, typeDef, ref cloneIndex);
                }
            }

            return cloneDetector.getClones();
        }

        private void prepareAnalyzedProjects()
        {
            foreach (AnalyzedProject analyzedProject in analyzedProjectList)
            {
                // For each selected project, metrics are computed before the design,
                // implementation and architecture smell detections.
                if (!analyzedProject.GetProject().IsReferencedProject) //Don't smell detect for referenced projects
                {
                    Logger.getInstance().log("RenvaRex - Analyzing project " + analyzedProject.ProjectName + " to detect smells and compute metrics");
                    analyzedProject.ComputeMetrics();
                    analyzedProject.DetectDesignSmells();
                    analyzedProject.DetectImplSmells();
                    analyzedProject.DetectArchSmells(analyzedProject.ProjectName);
                }
            }
        }

        /// <summary>
        /// Must run after analyzeAsync, because the line count is built from analyzedProjectList. A
        /// trial license over the limit prints the message and ends the process with exit code 1.
        /// </summary>
        internal void checkLimitedFunctionality()
        {
            if (IsLicenseRestrictionsApplicable())
            {
                System.Console.Out.WriteLine(AppConstants.LIMITED_FUNCTIONALITY_TRIAL);
                Logger.getInstance().log("RenvaRex - " + AppConstants.LIMITED_FUNCTIONALITY_TRIAL, LogMsgType.WARNING, "", TelemetrySource.RENVAREX);
                Environment.Exit(1);
            }
        }

        private bool IsLicenseRestrictionsApplicable()
        {
            double appLOC = getTotalLOC();

            // The comparison is strictly greater: with the 50000 limit, exactly 50000 lines passes
            // and 50001 exits.
            if (appManager.LicenseType.Equals(LicenseType.TRIAL) && appLOC > AppConstants.MAX_TRIAL_LOC)
            {
                return true;
            }

            return false;
        }

        private double getTotalLOC()
        {
            // As a side effect this also replaces summaryList, so a later getSummaryList returns
            // these same summaries.
            List<AnalyzedProjectSummary> analyzedProjectSummaries = prepareProjectSummary();
            AnalyzedSolutionSummary solutionSummary = null;

            // An empty solution name makes the batch file the summary's name; either way the total
            // comes from the same project summaries.
            if (string.IsNullOrEmpty(appManager.SolutionName))  // View is set in Batch Mode
            {
                solutionSummary = new AnalyzedSolutionSummary(appManager.BatchFile, analyzedProjectSummaries);
            }
            else// View is set in Solution Mode 
            {
                solutionSummary = new AnalyzedSolutionSummary(appManager.SolutionName, analyzedProjectSummaries);
            }

            return solutionSummary.TotalLoc;
        }

        private List<AnalyzedProjectSummary> prepareProjectSummary()
        {
            summaryList = new List<AnalyzedProjectSummary>();
            foreach (AnalyzedProject analyzedProject in analyzedProjectList)
            {
                if (!analyzedProject.GetProject().IsReferencedProject) //Summary is not computed for Referenced projects
                {
                    AnalyzedProjectSummary summary = new AnalyzedProjectSummary(analyzedProject);
                    summary.ComputeSummary();
                    summaryList.Add(summary);
                }
            }
            return summaryList;
        }

        internal List<AnalyzedProjectSummary> getSummaryList()
        {
            // Builds summaries only when none exist yet; otherwise it returns those from the last
            // prepareProjectSummary call, which may be the one made by the trial check.
            if (summaryList == null)
            {
                prepareProjectSummary();
            }
            return summaryList;
        }
    }
}
