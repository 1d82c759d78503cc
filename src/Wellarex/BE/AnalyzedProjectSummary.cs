/*
 * Snapshots one project's size and smell counts, then totals such snapshots for a solution or
 * batch. ComputeSummary copies list counts at call time, so it belongs after the detect methods
 * and does not follow later changes. AnalyzedSolutionSummary reads each summary once in its
 * constructor, so every summary needs ComputeSummary first.
 */
using System.Collections.Generic;
using System.Linq;

namespace Wellarex.BE
{
    /// <summary>
    /// Lines of code, types, methods and the three smell counts of one project.
    /// </summary>
    class AnalyzedProjectSummary
    {
        private AnalyzedProject analyzedProject;

        public AnalyzedProjectSummary(AnalyzedProject analyzedProject)
        {
            this.analyzedProject = analyzedProject;
        }

        public int Loc { get; private set; }
        public int TypeCount { get; private set; }
        public int MethodCount { get; private set; }
        public int DesignSmellCount { get; private set; }
        public int ImplSmellCount { get; private set; }
        public int ArchSmellCount { get; private set; }

        public void ComputeSummary()
        {
            Loc = analyzedProject.GetProject().GetLoc();
            // TypeCount and MethodCount walk the model directly rather than the metric lists, so
            // they do not need ComputeMetrics.
            TypeCount = analyzedProject.GetProject().GetAllNamespaces().Sum(n => n.GetAllTypes().Count);
            // Constructors count as methods here, since SM_Type puts them in Methods.
            MethodCount = analyzedProject.GetProject().GetAllNamespaces().Sum(n => n.GetAllTypes().Sum(t => t.Methods.Count));
            DesignSmellCount = analyzedProject.DesignSmellList.Count;
            ImplSmellCount = analyzedProject.ImplSmellList.Count;
            ArchSmellCount = analyzedProject.ArchSmellList.Count;
        }
    }

    /// <summary>
    /// The totals of the project summaries of one solution or batch file.
    /// </summary>
    class AnalyzedSolutionSummary
    {
        public AnalyzedSolutionSummary(string name, List<AnalyzedProjectSummary> summaries)
        {
            Name = name;
            // An empty list gives zeros; Enumerable.Sum on ints is checked, so a total past
            // int.MaxValue throws OverflowException.
            TotalLoc = summaries.Sum(s => s.Loc);
            TotalTypes = summaries.Sum(s => s.TypeCount);
            TotalMethods = summaries.Sum(s => s.MethodCount);
            TotalDesignSmells = summaries.Sum(s => s.DesignSmellCount);
            TotalImplSmells = summaries.Sum(s => s.ImplSmellCount);
            TotalArchSmells = summaries.Sum(s => s.ArchSmellCount);
        }

        public string Name { get; private set; }
        public int TotalLoc { get; private set; }
        public int TotalTypes { get; private set; }
        public int TotalMethods { get; private set; }
        public int TotalDesignSmells { get; private set; }
        public int TotalImplSmells { get; private set; }
        public int TotalArchSmells { get; private set; }
    }
}
