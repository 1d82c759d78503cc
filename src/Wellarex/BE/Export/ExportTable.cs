/*
 * Describes the five record kinds that both exporters share, each as a name, a column header list
 * and a function that turns one analysed project into rows whose values line up with those
 * columns. GetCheckedProjects picks the projects to write, and ToText renders each value the same
 * way for every exporter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Wellarex.BE.Export
{
    /// <summary>
    /// One kind of record that both exporters write: its name, its columns and the rows of one
    /// project.
    /// </summary>
    class ExportTable
    {
        public string Name { get; private set; }
        public string[] Columns { get; private set; }
        public Func<AnalyzedProject, IEnumerable<object[]>> Rows { get; private set; }

        /// <summary>
        /// Exporters write the tables in this order; a new column needs its value at the same index
        /// in its Rows array.
        /// </summary>
        public static readonly ExportTable[] All =
        {
            new ExportTable
            {
                Name = "TypeMetrics",
                Columns = new[] { "Namespace", "Type", "LOC", "NOF", "NOM", "NOPM", "WMC", "DIT", "NC", "LCOM", "FANIN", "FANOUT" },
                Rows = p => p.TypeMetricsList.Select(m => new object[] { m.Type.Namespace.Name, m.Type.Name, m.LOC, m.NOF, m.NOM, m.NOPM, m.WMC, m.DIT, m.NC, m.LCOM, m.FANIN, m.FANOUT })
            },
            new ExportTable
            {
                Name = "MethodMetrics",
                Columns = new[] { "Namespace", "Type", "Method", "LOC", "CC", "PC" },
                Rows = p => p.MethodMetricsList.Select(m => new object[] { m.Method.Type.Namespace.Name, m.Method.Type.Name, m.Method.Name, m.LOC, m.CC, m.PC })
            },
            new ExportTable
            {
                Name = "DesignSmells",
                Columns = new[] { "Namespace", "Type", "Smell", "Cause" },
                Rows = p => p.DesignSmellList.Select(s => new object[] { s.Namespace, s.TypeName, s.Name, s.Cause })
            },
            new ExportTable
            {
                Name = "ImplementationSmells",
                Columns = new[] { "Namespace", "Type", "Method", "Smell", "Cause" },
                Rows = p => p.ImplSmellList.Select(s => new object[] { s.Namespace, s.TypeName, s.MethodName, s.Name, s.Cause })
            },
            new ExportTable
            {
                Name = "ArchitectureSmells",
                Columns = new[] { "Namespace", "Smell", "Cause" },
                Rows = p => p.ArchSmellList.Select(s => new object[] { s.Namespace, s.Name, s.Cause })
            }
        };

        /// <summary>
        /// The analysed projects that are checked in the project list.
        /// </summary>
        public static IEnumerable<AnalyzedProject> GetCheckedProjects(ExportProperties exportProperties)
        {
            // Matching is by project name alone, so an analysed project is written when any
            // checked entry has its name.
            return exportProperties.AnalyzedProjectList.Where(p => exportProperties.ProjectList.Any(c => c.IsChecked && c.Name == p.ProjectName));
        }

        public static string ToText(object value)
        {
            // Invariant culture writes 0.25 rather than 0,25 whatever the machine's locale; a null
            // value gives an empty string.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
