using Wellarex.Utils;
using System.Linq;
using System.Xml.Linq;

namespace Wellarex.BE.Export
{
    /// <summary>
    /// Writes the results into one XML file: a &lt;Project Name="..."&gt; element per project, holding
    /// an element per kind of record with a &lt;Row&gt; per record.
    /// </summary>
    class ExportToXML : IExport
    {
        private TelemetrySource source;

        public ExportToXML(TelemetrySource source)
        {
            this.source = source;
        }

        public void Export(ExportProperties exportProperties)
        {
            XElement root = new XElement("Projects", ExportTable.GetCheckedProjects(exportProperties).Select(p => new XElement("Project", new XAttribute("Name", p.ProjectName),
                ExportTable.All.Select(table => new XElement(table.Name, table.Rows(p).Select(row => new XElement("Row",
                    table.Columns.Select((column, i) => new XAttribute(column, ExportTable.ToText(row[i]))))))))));
            root.Save(exportProperties.ExportFileName);
            Logger.getInstance().log("Export - Written: " + exportProperties.ExportFileName, LogMsgType.INFO, "", source);
        }
    }
}
