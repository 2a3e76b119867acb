using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client
{
    public static class ClientAppSettingsDefaults
    {
        /// <summary>The defaults of the keys the client reads; a platform's own defaults come after these.</summary>
        public static void SetClientDefaults(this GlobalAppSettings appSettings)
        {
            appSettings.Defaults = appSettings.Defaults
                .Update("publicServer.url", "https://services.example.invalid")
                .Update("automaticVersionCheck.enabled", true)
                .Update("errorReports.email", string.Empty);
        }
    }
}
