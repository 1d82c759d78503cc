// Stand-in for the telemetry spooler: there is no telemetry service here, so it logs what would
// be sent.
using Wellarex.BE.TrendAnalysis;
using Wellarex.Utils;
using System.Collections.Generic;

namespace Wellarex.BE
{
    class Spooler
    {
        public void SendAnalysisSummary(AnalyzedSolutionSummary summary, TelemetrySource source)
        {
            Logger.getInstance().log("Spooler - Analysis summary of " + summary.Name + ": LOC " + summary.TotalLoc + ", types " + summary.TotalTypes + ", methods " + summary.TotalMethods + ", design smells " + summary.TotalDesignSmells
                + ", implementation smells " + summary.TotalImplSmells + ", architecture smells " + summary.TotalArchSmells, LogMsgType.INFO, "", source);
        }

        public void SendTrendAnalysisSummary(List<TrendAnalysisUnit> units, double loc, TelemetrySource source)
        {
            foreach (TrendAnalysisUnit unit in units)
            {
                Logger.getInstance().log("Spooler - Trend analysis summary of " + unit.Version + ": LOC " + unit.TotalLoc + ", design smells " + unit.DesignSmellCount
                    + ", implementation smells " + unit.ImplSmellCount + ", architecture smells " + unit.ArchSmellCount, LogMsgType.INFO, "", source);
            }
            Logger.getInstance().log("Spooler - Trend analysis over " + units.Count + " versions, LOC " + loc, LogMsgType.INFO, "", source);
        }
    }
}
