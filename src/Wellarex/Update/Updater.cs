using Wellarex.Utils;
using System;
using System.Xml.Linq;

namespace Wellarex.Update
{
    class Updater
    {
        /// <summary>
        /// Reads &lt;versions&gt;&lt;appName&gt;x.y.z&lt;/appName&gt;&lt;/versions&gt; at the url and returns
        /// that version when it is newer than the current one, else null.
        /// </summary>
        public static string IsNewVersionAvailable(string url, string appName, Version currentVersion)
        {
            try
            {
                XElement latest = XDocument.Load(url).Root.Element(appName);
                if (latest != null && new Version(latest.Value.Trim()) > currentVersion)
                {
                    return latest.Value.Trim();
                }
            }
            catch (Exception ex)
            {
                Logger.getInstance().log("Updater - Could not check for a new version: " + ex.Message, LogMsgType.WARNING, url, TelemetrySource.RENVAREX);
            }
            return null;
        }
    }
}
