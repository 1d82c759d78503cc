/*
 * Plain property holders with no behaviour. TypeMetrics and MethodMetrics attach computed numbers
 * to a source-model type or method. Smell names one smell by its place and cause, and Hotspot
 * counts the smells of one type.
 */
using SourceModel;

namespace Wellarex.BE
{
    class TypeMetrics
    {
        public SM_Type Type { get; set; }
        public int LOC { get; set; }
        public int NOF { get; set; }
        public int NOM { get; set; }
        public int NOPM { get; set; }
        public int WMC { get; set; }
        public int DIT { get; set; }
        public int NC { get; set; }
        /// <summary>
        /// LCOM is the only metric stored as a double; all the others are whole numbers.
        /// </summary>
        public double LCOM { get; set; }
        public int FANIN { get; set; }
        public int FANOUT { get; set; }
    }

    class MethodMetrics
    {
        public SM_Method Method { get; set; }
        public int LOC { get; set; }
        public int CC { get; set; }
        public int PC { get; set; }
    }

    /// <summary>
    /// A design, implementation or architecture smell; the method, and for architecture smells
    /// the type, are empty where the smell has none.
    /// </summary>
    class Smell
    {
        public string Namespace { get; set; }
        public string TypeName { get; set; }
        public string MethodName { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// TrendAnalyzer's identity key leaves Cause out. A smell whose cause text changes between
        /// versions still counts as the same smell.
        /// </summary>
        public string Cause { get; set; }
    }

    class Hotspot
    {
        public string Namespace { get; set; }
        public string TypeName { get; set; }
        public int SmellCount { get; set; }
    }
}
