// Stand-in for the licence service, which cannot be reached here: Verify() always refuses and
// nothing can make it pass.
using Wellarex.Utils;

namespace Wellarex.BE.Licensing
{
    class License
    {
        private TelemetrySource source;

        public License(TelemetrySource source)
        {
            this.source = source;
        }

        public bool Verify()
        {
            Logger.getInstance().log("License - No licence service can be reached; the licence is refused.", LogMsgType.WARNING, "", source);
            return false;
        }

        public LicenseType GetLicenseType()
        {
            return LicenseType.TRIAL;
        }
    }
}
