/*
 * Holds the batch-mode inputs: project paths for plain analysis, solutions or git settings for
 * trend analysis, and projects to exempt.
 */
using Wellarex.BE.TrendAnalysis;
using System.Collections.Generic;

namespace RenvaRex
{
    class BatchOptions
    {
        public List<string> projectPathList { get; set; }
        public List<SelectedSolution> solutionList { get; set; }
        public List<string> versionList { get; set; }
        public List<string> exemptProjectList { get; set; }

        /// <summary>
        /// The four lists start empty, so callers can test Count without a null check;
        /// selectedProjectsList is not initialized and stays null until it is set.
        /// </summary>
        public BatchOptions()
        {
            projectPathList = new List<string>();
            solutionList = new List<SelectedSolution>();
            versionList = new List<string>();
            exemptProjectList = new List<string>();
        }

        public string gitRepoPath { get; set; }
        public string tempFolderPath { get; set; }
        public string gitBashPath { get; set; }
        public List<SelectedProjects> selectedProjectsList { get; set; }
        public int autoChooseVersions { get; set; }
        public bool IsAutoChooseVersionsMode { get; set; }
    }
}
