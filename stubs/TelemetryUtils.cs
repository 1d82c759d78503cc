// Stand-in for the telemetry set-up: there is no telemetry service here, so it only logs.
namespace Wellarex.Utils
{
    class TelemetryUtils
    {
        public static void ensureTelemetrySetup(string path)
        {
            Logger.getInstance().log("Telemetry - No telemetry service; set-up skipped.");
        }

        public static void invokePostman()
        {
            Logger.getInstance().log("Telemetry - No telemetry service; nothing is sent.");
        }
    }
}
