using System;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client
{
    /// <summary>
    /// Keys must match, letter for letter, the strings the settings extensions and services read.
    /// </summary>
    public static class ClientAppSettingsDefaults
    {
        /// <summary>The defaults of the keys the client reads; a platform's own defaults come after these.</summary>
        public static void SetClientDefaults(this GlobalAppSettings appSettings)
        {
            // Each value has the type the client reads it as. captureMode is the enum's name,
            // interval a TimeSpan, awayWhenInactiveFor minutes, and "" for the suspension means
            // none. The duration format escapes its colons, as TimeSpan custom formats require.
            appSettings.Defaults = appSettings.Defaults
                .Update("publicServer.url", "https://services.example.invalid")
                .Update("errorReports.email", string.Empty)
                .Update("license", null)
                .Update("general.allowEditSettings", true)
                .Update("general.dayStartShift", TimeSpan.Zero)
                .Update("privacyAndNotifications.comingFromAwayNotification", true)
                .Update("privacyAndNotifications.showTrayIcon", true)
                .Update("privacyAndNotifications.suspendAwayNotificationUntil", "")
                .Update("automaticVersionCheck.enabled", true)
                .Update("screenshots.enabled", false)
                .Update("tracking.awayWhenInactiveFor", 5)
                .Update("plugins.cacheEnabled", true)
                .Update("tracking.showAwayViewAlwaysAfterUnlock", false)
                .Update("tracking.screenshots.settings.captureMode", "SingleScreen")
                .Update("tracking.screenshots.settings.format", "jpg")
                .Update("tracking.screenshots.settings.quality", 50)
                .Update("tracking.screenshots.settings.resolutionScale", 100)
                .Update("tracking.screenshots.settings.interval", TimeSpan.FromMinutes(5))
                .Update("tracking.screenshots.settings.doNotObserveApplicationChange", false)
                .Update("tracking.screenshots.settings.tooltipDisplay", false)
                .Update("tracking.screenshots.settings.processWhitelist", Array.Empty<string>())
                .Update("tracking.screenshots.settings.processBlacklist", Array.Empty<string>())
                .Update("export.delimiter", ",")
                .Update("export.dateTimeFormat", "yyyy-MM-dd HH:mm:ss")
                .Update("export.durationFormat", @"hh\:mm\:ss");
        }
    }
}
