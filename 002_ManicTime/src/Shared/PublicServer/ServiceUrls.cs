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

        /// <summary>The cloud sign-in's OpenID Connect authority: the public server itself.</summary>
        public static string Authority => _settings.GetSnapshot().Get<string>(BaseUrlKey).TrimEnd('/');

        public static string ErrorReportService => Combine("errorReports");

        public static string ErrorCodeService => Combine("errorCodes");

        public static string VersionService => Combine("version");

        public static string LicenseService => Combine("licenses");

        private static string Combine(string service) => Authority + "/" + service;
    }

    /// <summary>The latest published version, as the version service reports it.</summary>
    public class VersionDetails
    {
        public string Version { get; set; }
    }
}
