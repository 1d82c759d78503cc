/*
 * Command-line flags and bracketed section labels for console input, plus a minimum input count.
 */
namespace RenvaRex
{
    class ConsoleConstants
    {
        internal const string TREND = "-trend";
        internal const string EXPORT_XML = "-X";
        internal const string EXPORT_CSV = "-C";
        /// <summary>
        /// A plain count; the bracketed labels keep their brackets and spacing exactly as written.
        /// </summary>
        internal const int MIN_DESIRED_INPUTS = 2;
        internal const string PROJECTS = "[Projects]";
        internal const string SOLUTIONS = "[Solutions for trend analysis]";
        internal const string GIT = "[Git repo path]";
        internal const string TEMP = "[Temp folder path]";
        internal const string VERSIONS = "[Versions]";
        internal const string EXEMPT = "[Exempt projects]";
        internal const string GITBASH = "[Git bash path]";
        internal const string AUTOCHOOSE = "[Auto choose versions]";
    }
}
