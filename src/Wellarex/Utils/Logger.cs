using System;
using System.IO;

namespace Wellarex.Utils
{
    enum LogMsgType { INFO, WARNING, ERROR }

    enum TelemetrySource { RENVAREX, Console }

    /// <summary>
    /// Appends one time-stamped line per message to Wellarex.log in the app data folder.
    /// </summary>
    class Logger
    {
        private static readonly Logger instance = new Logger();

        private Logger()
        {
        }

        public static Logger getInstance()
        {
            return instance;
        }

        public void log(string msg)
        {
            log(msg, LogMsgType.INFO, "", TelemetrySource.RENVAREX);
        }

        /// <summary>
        /// A log file that cannot be written is passed over, so logging never stops an analysis.
        /// </summary>
        public void log(string msg, LogMsgType type, string extra, TelemetrySource source)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + type + "] [" + source + "] " + msg + (string.IsNullOrEmpty(extra) ? "" : " " + extra);
            lock (instance)
            {
                try
                {
                    RegistryUtils.ensureAppDataFolder();
                    File.AppendAllText(Path.Combine(RegistryReader.getWellarexAppDataDir(), "Wellarex.log"), line + Environment.NewLine);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
