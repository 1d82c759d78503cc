/*
 * Carries the parsed command-line settings from InputArgs to the run. The constructor starts
 * exportMode at CSV, and exportFileName is filled only for XML while exportFolderPath is filled
 * only for CSV.
 */
using System;

namespace RenvaRex
{
    enum ExportMode { XML, CSV }

    class InputCommand
    {
        internal InputCommand()
        {
            exportMode = ExportMode.CSV;
        }

        public Boolean isBatchMode { get; set; }
        public string solutionPath { get; set; }
        public string batchFilePath { get; set; }

        public Boolean isTrendAnalysis { get; set; }

        public ExportMode exportMode { get; set; }

        public string exportFileName { get; set; }
        public string exportFolderPath { get; set; }
    }
}
