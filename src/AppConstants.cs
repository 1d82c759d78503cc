/*
 * Holds the trial line-of-code limit and the messages shown when the license or the trial limit
 * fails.
 */
namespace RenvaRex
{
    class AppConstants
    {
        public const string ERROR_INVALID_LICENSE = "The application could not find a valid license or the license has expired.";
        public const string APP_NAME = "Wellarex";

        public const int MAX_TRIAL_LOC = 50000;
        /// <summary>
        /// Declared static rather than const because concatenating an int does not form a constant
        /// expression in C#.
        /// </summary>
        public static string LIMITED_FUNCTIONALITY_TRIAL = "The trial version allows you to analyze an application lesser than " + MAX_TRIAL_LOC + " lines of code in size. The selected application has crossed the threshold, therefore the requested operation cannot be completed. Please consider buying a Professional edition of Wellarex for unrestricted access to the functionality.";
    }
}
