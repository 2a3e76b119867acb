using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.PublicServer
{
    /// <summary>
    /// The addresses of the public services. All of them hang off one setting, "publicServer.url",
    /// read each time so that a deployment or user file can point it elsewhere.
    /// </summary>
    public static class ServiceUrls
    {
        private const string BaseUrlKey = "publicServer.url";

        private static GlobalAppSettings _settings;

        public static void Initialize(GlobalAppSettings settings) => _settings = settings;

        public static string ErrorReportService => Combine("errorReports");

        private static string Combine(string service) => _settings.GetSnapshot().Get<string>(BaseUrlKey).TrimEnd('/') + "/" + service;
    }

    /// <summary>The latest published version, as the version service reports it.</summary>
    public class VersionDetails
    {
        public string Version { get; set; }
    }
}
