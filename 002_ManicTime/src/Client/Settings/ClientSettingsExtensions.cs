using System;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Screenshots.Settings;
using Oblatix.ManicTime.Shared.UserSettings.Dto.Common;

namespace ManicTime.Client.Settings
{
    /// <summary>Typed access to the client's settings; each reads or writes the dotted key named in it.</summary>
    public static class ClientSettingsExtensions
    {
        /// <summary>
        /// Keys used by several members are constants, so get, can-update and set share one
        /// spelling.
        /// </summary>
        private const string ComingFromAwayNotification = "privacyAndNotifications.comingFromAwayNotification";
        private const string AwayWhenInactiveFor = "tracking.awayWhenInactiveFor";
        /// <summary>
        /// The prefix ends with a dot so each field name appends directly, as in
        /// "tracking.screenshots.settings.quality".
        /// </summary>
        private const string ScreenshotSettings = "tracking.screenshots.settings.";

        /// <summary>Whether the away window opens when the user comes back.</summary>
        public static bool GetPrivacyAndNotificationsComingFromAwayNotification(this IGlobalAppSettingsSnapshot snapshot)
            => snapshot.Get<bool>(ComingFromAwayNotification);

        /// <summary>
        /// Returns false when a read-only source, such as the server, sets the value.
        /// </summary>
        public static bool CanUpdatePrivacyAndNotificationsComingFromAwayNotification(this IGlobalAppSettingsSnapshot snapshot)
            => snapshot.CanUpdate(ComingFromAwayNotification);

        public static void SetPrivacyAndNotificationsComingFromAwayNotification(this IGlobalAppSettingsUpdater updater, bool value)
            => updater.Update(ComingFromAwayNotification, value);

        public static bool GetPrivacyAndNotificationsShowTrayIcon(this IGlobalAppSettingsSnapshot snapshot)
            => snapshot.Get<bool>("privacyAndNotifications.showTrayIcon");

        public static bool GetGeneralAllowEditSettings(this IGlobalAppSettingsSnapshot snapshot)
            => snapshot.Get<bool>("general.allowEditSettings");

        public static bool ShowAwayViewAlwaysAfterUnlock(this IGlobalAppSettingsSnapshot snapshot)
            => snapshot.Get<bool>("tracking.showAwayViewAlwaysAfterUnlock");

        public static bool CanUpdateAutomaticVersionCheckEnabled(this IGlobalAppSettingsSnapshot snapshot)
            => snapshot.CanUpdate("automaticVersionCheck.enabled");

        /// <summary>
        /// The same check, for the away timeout that SetAwayWhenInactiveFor writes.
        /// </summary>
        public static bool CanUpdateAwayWhenInactiveFor(this IGlobalAppSettingsSnapshot snapshot)
            => snapshot.CanUpdate(AwayWhenInactiveFor);

        /// <summary>Minutes without input after which the user is away.</summary>
        public static void SetAwayWhenInactiveFor(this IGlobalAppSettingsUpdater updater, int minutes)
            => updater.Update(AwayWhenInactiveFor, minutes);

        /// <summary>
        /// Arguments follow the TrackerScreenshotSettings constructor's order. The two process
        /// lists fall back to empty arrays when the stored value is null.
        /// </summary>
        public static TrackerScreenshotSettings GetTrackingScreenshotsSettings(this IGlobalAppSettingsSnapshot snapshot)
            => new TrackerScreenshotSettings(
                snapshot.Get<ScreenCaptureMode>(ScreenshotSettings + "captureMode"),
                snapshot.Get<string>(ScreenshotSettings + "format"),
                snapshot.Get<int>(ScreenshotSettings + "quality"),
                snapshot.Get<int>(ScreenshotSettings + "resolutionScale"),
                snapshot.Get<TimeSpan>(ScreenshotSettings + "interval"),
                snapshot.Get<bool>(ScreenshotSettings + "doNotObserveApplicationChange"),
                snapshot.Get<bool>(ScreenshotSettings + "tooltipDisplay"),
                snapshot.Get<string[]>(ScreenshotSettings + "processWhitelist") ?? Array.Empty<string>(),
                snapshot.Get<string[]>(ScreenshotSettings + "processBlacklist") ?? Array.Empty<string>());

        /// <summary>
        /// Writes all nine fields, so no field keeps a value from an earlier set.
        /// </summary>
        public static void SetTrackingScreenshotsSettings(this IGlobalAppSettingsUpdater updater, TrackerScreenshotSettings settings)
        {
            // Stored as the enum's name, the form of the "SingleScreen" default, which
            // GetTrackingScreenshotsSettings reads back as ScreenCaptureMode.
            updater.Update(ScreenshotSettings + "captureMode", settings.CaptureMode.ToString());
            updater.Update(ScreenshotSettings + "format", settings.Format);
            updater.Update(ScreenshotSettings + "quality", settings.Quality);
            updater.Update(ScreenshotSettings + "resolutionScale", settings.ResolutionScale);
            // Written as a TimeSpan, the type of the default and of the read.
            updater.Update(ScreenshotSettings + "interval", settings.Interval);
            updater.Update(ScreenshotSettings + "doNotObserveApplicationChange", settings.DoNotObserveApplicationChange);
            updater.Update(ScreenshotSettings + "tooltipDisplay", settings.TooltipDisplay);
            updater.Update(ScreenshotSettings + "processWhitelist", settings.ProcessWhitelist);
            updater.Update(ScreenshotSettings + "processBlacklist", settings.ProcessBlacklist);
        }
    }
}
