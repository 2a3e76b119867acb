/*
 * Event payload carrying the details of a newer version, published by VersionChecker when a check
 * finds one.
 */
using Oblatix.ManicTime.Shared.PublicServer;

namespace ManicTime.Mac.StartupServices.VersionCheck
{
    public class VersionUpdateAvailable
    {
        public VersionDetails VersionDetails { get; }

        public VersionUpdateAvailable(VersionDetails versionDetails)
        {
            VersionDetails = versionDetails;
        }
    }
}
