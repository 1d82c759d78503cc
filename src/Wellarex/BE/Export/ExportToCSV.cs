/*
 * Writes the analysis results as comma-separated files into a folder and logs each file written. A
 * non-null trend list, even an empty one, switches to the two trend files and nothing else is
 * written. Otherwise each ExportTable becomes one file whose rows start with the project name.
 * Every file is written whole, header first.
 */
using Wellarex.BE.TrendAnalysis;
using Wellarex.Utils;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Wellarex.BE.Export
{
    /// <summary>
    /// Writes a CSV file per kind of record into the folder, the project name first in each row;
    /// or, for a trend analysis, TrendAnalysis.csv and Hotspots.csv.
    /// </summary>
    class ExportToCSV : IExport
    {
        private TelemetrySource source;

        public ExportToCSV(TelemetrySource source)
        {
            this.source = source;
        }

        public void Export(ExportProperties exportProperties)
        {
            if (exportProperties.TrendAnalysisUnitList != null)
            {
                exportTrend(exportProperties.TrendAnalysisUnitList, exportProperties.FolderPath);
                return;
            }
            foreach (ExportTable table in ExportTable.All)
            {
                IEnumerable<object[]> rows = ExportTable.GetCheckedProjects(exportProperties)
                    .SelectMany(p => table.Rows(p).Select(row => new object[] { p.ProjectName }.Concat(row).ToArray()));
                // A file is written for every table even when no project is checked, and then
                // holds only the header.
                writeFile(Path.Combine(exportProperties.FolderPath, table.Name + ".csv"), new[] { "Project" }.Concat(table.Columns), rows);
            }
        }

        private void exportTrend(List<TrendAnalysisUnit> units, string folderPath)
        {
            writeFile(Path.Combine(folderPath, "TrendAnalysis.csv"),
                new[] { "Version", "LOC", "DesignSmells", "ImplementationSmells", "ArchitectureSmells", "SmellsIntroduced", "SmellsRemoved" },
                units.Select(u => new object[] { u.Version, u.TotalLoc, u.DesignSmellCount, u.ImplSmellCount, u.ArchSmellCount, u.SmellsIntroduced, u.SmellsRemoved }));
            writeFile(Path.Combine(folderPath, "Hotspots.csv"), new[] { "Version", "Project", "Namespace", "Type", "SmellCount" },
                units.SelectMany(u => u.AnalyzedProjectList.SelectMany(p => p.HotspotList.Select(h => new object[] { u.Version, p.ProjectName, h.Namespace, h.TypeName, h.SmellCount }))));
        }

        private void writeFile(string path, IEnumerable<string> header, IEnumerable<object[]> rows)
        {
            // Values are rendered with ToText and quoted when needed; header names are joined as
            // they are.
            IEnumerable<string> lines = new[] { string.Join(",", header) }.Concat(rows.Select(row => string.Join(",", row.Select(v => quote(ExportTable.ToText(v))))));
            // WriteAllLines replaces any existing file of that name.
            File.WriteAllLines(path, lines);
            Logger.getInstance().log("Export - Written: " + path, LogMsgType.INFO, "", source);
        }

        private static string quote(string value)
        {
            // A value holding a comma or a quote is wrapped in quotes with inner quotes doubled,
            // so a"b becomes "a""b".
            return value.Contains(',') || value.Contains('"') ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }
    }
}
