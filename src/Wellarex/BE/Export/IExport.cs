using Wellarex.BE.TrendAnalysis;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Wellarex.BE.Export
{
    interface IExport
    {
        void Export(ExportProperties exportProperties);
    }

    /// <summary>
    /// What to export and where: CSV files go into FolderPath, XML into the one file
    /// ExportFileName. With TrendAnalysisUnitList set, the CSV export writes the trend results.
    /// </summary>
    class ExportProperties
    {
        public object Sender { get; set; }
        public ObservableCollection<Projects> ProjectList { get; set; }
        public string FolderPath { get; set; }
        public List<AnalyzedProject> AnalyzedProjectList { get; set; }
        public bool IsExportToOneFile { get; set; }
        public string SolutionName { get; set; }
        public string ExportFileName { get; set; }
        public List<TrendAnalysisUnit> TrendAnalysisUnitList { get; set; }
    }
}
