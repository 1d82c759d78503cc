using System.Collections.Generic;
using System.Linq;

namespace Wellarex.BE.TrendAnalysis
{
    /// <summary>
    /// Fills each unit's smell counts and, from the second unit on, how many smells are new and
    /// how many of the previous unit's are gone. A smell is the same when its project, namespace,
    /// type, method and name are.
    /// </summary>
    class TrendAnalyzer
    {
        private List<TrendAnalysisUnit> units;

        public TrendAnalyzer(List<TrendAnalysisUnit> units)
        {
            this.units = units;
        }

        public void PopulateTrendAnalysisInfo()
        {
            List<string> previous = null;
            foreach (TrendAnalysisUnit unit in units)
            {
                unit.DesignSmellCount = unit.AnalyzedProjectList.Sum(p => p.DesignSmellList.Count);
                unit.ImplSmellCount = unit.AnalyzedProjectList.Sum(p => p.ImplSmellList.Count);
                unit.ArchSmellCount = unit.AnalyzedProjectList.Sum(p => p.ArchSmellList.Count);
                List<string> current = unit.AnalyzedProjectList.SelectMany(p => p.DesignSmellList.Concat(p.ImplSmellList).Concat(p.ArchSmellList)
                    .Select(s => string.Join("|", p.ProjectName, s.Namespace, s.TypeName, s.MethodName, s.Name))).ToList();
                if (previous != null)
                {
                    unit.SmellsIntroduced = current.Count(s => !previous.Contains(s));
                    unit.SmellsRemoved = previous.Count(s => !current.Contains(s));
                }
                previous = current;
            }
        }
    }
}
