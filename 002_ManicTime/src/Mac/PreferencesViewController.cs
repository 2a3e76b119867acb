/*
 * Preferences window controller that copies stored settings into its controls when the nib loads
 * and writes them back when the window closes. AwakeFromNib reads one settings snapshot, sets each
 * control's state and enables each one only where the snapshot says that setting may be changed.
 * It also keeps the screenshot settings, so the fields this window does not edit survive the save.
 * WindowWillClose opens an updater, stages every edited value, handles a change of the screenshots
 * switch, commits, then applies the run-at-load choice and disposes the window and this
 * controller.
 */
using Foundation;
using System;
using AppKit;
using ManicTime.Client.Tracker.Mac;
using ManicTime.Client.Tracker.States.SaveOnClose;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Settings;
using ManicTime.Mac.Screenshots;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Screenshots.Settings;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Store;
using System.Threading;
using Plugins.Mac.MacTracker.PreventUserIdle;
using ManicTime.Client.Settings.ResolutionScales;
using Oblatix.ManicTime.Shared;

namespace ManicTime.Mac
{
    [Register("PreferencesViewController")]
    public partial class PreferencesViewController : NSWindowController
    {
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly AutoStartupService _runAtLoadService;
        private readonly ScreenshotStore _screenshotStore;

        /// <summary>
        /// Set in AwakeFromNib and reused on close, where only the capture mode comes from the UI
        /// and every other screenshot field is copied from here; AwakeFromNib must therefore run
        /// before the window can close.
        /// </summary>
        private TrackerScreenshotSettings _screenshotSettings;

        #region Constructors
        
        // Called when created from unmanaged code
        public PreferencesViewController(IntPtr handle) : base(handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public PreferencesViewController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public PreferencesViewController(GlobalAppSettings globalAppSettings, AutoStartupService runAtLoadService, ScreenshotStore screenshotStore) : base("PreferencesView")
        {
            _globalAppSettings = globalAppSettings;
            _runAtLoadService = runAtLoadService;
            _screenshotStore = screenshotStore;
        }

        #endregion

        //strongly typed window accessor
        public new PreferencesView Window => (PreferencesView)base.Window;

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            IGlobalAppSettingsSnapshot globalAppSettingsSnapshot = _globalAppSettings.GetSnapshot();

            ctrlCheckForUpdates.State = globalAppSettingsSnapshot.Get<bool>("automaticVersionCheck.enabled") ? NSCellStateValue.On : NSCellStateValue.Off;
            ctrlCheckForUpdates.Enabled = globalAppSettingsSnapshot.CanUpdateAutomaticVersionCheckEnabled();

            ctrlEnableScreenshots.State = globalAppSettingsSnapshot.Get<bool>("screenshots.enabled") ? NSCellStateValue.On : NSCellStateValue.Off;
            ctrlEnableScreenshots.Enabled = globalAppSettingsSnapshot.CanUpdate("screenshots.enabled");

            _screenshotSettings = globalAppSettingsSnapshot.GetTrackingScreenshotsSettings();
            // Item 0 is treated as single screen and item 1 as all screens, and any mode other
            // than SingleScreen shows item 1. The close handler maps SelectedIndex back the same
            // way, so the combo box items must keep that order.
            cbScreenshotCaptureMode.Select(_screenshotSettings.CaptureMode == Oblatix.ManicTime.Shared.UserSettings.Dto.Common.ScreenCaptureMode.SingleScreen ? cbScreenshotCaptureMode.Values[0] : cbScreenshotCaptureMode.Values[1]);
            cbScreenshotCaptureMode.Enabled = globalAppSettingsSnapshot.CanUpdate("tracking.screenshots.settings.captureMode");

            // Run-at-load is read from the startup service, not from the settings, and this
            // control is never disabled.
            ctrlStartOnStartup.State = this._runAtLoadService.GetRunAtLoad() ? NSCellStateValue.On : NSCellStateValue.Off;

            // An unset nullable value shows as unchecked.
            cbShowAwayViewAfterInactivity.State = globalAppSettingsSnapshot.GetPrivacyAndNotificationsComingFromAwayNotification() == true ? NSCellStateValue.On : NSCellStateValue.Off;
            cbShowAwayViewAfterInactivity.Enabled = globalAppSettingsSnapshot.CanUpdatePrivacyAndNotificationsComingFromAwayNotification();

            txtAwayAfterXMinutesOfInactivity.StringValue = globalAppSettingsSnapshot.Get<int>("tracking.awayWhenInactiveFor").ToString();
            txtAwayAfterXMinutesOfInactivity.Enabled = globalAppSettingsSnapshot.CanUpdateAwayWhenInactiveFor();

            cbObserveApplicationPreventSleep.State = globalAppSettingsSnapshot.GetObserveApplicationPreventingSleep() ? NSCellStateValue.On : NSCellStateValue.Off;
            cbObserveApplicationPreventSleep.Enabled = globalAppSettingsSnapshot.CanUpdateObserveApplicationPreventingSleep();

            // Closing the window is what saves the preferences.
            Window.WillClose += WindowWillClose;
        }

        private void WindowWillClose(object sender, EventArgs e)
        {
            // Taken before the updater is opened, so the stored screenshots flag and server
            // settings can be compared with what the user chose.
            var previousGlobalSettingsSnapshot = _globalAppSettings.GetSnapshot();

            var previousScreenshotsEnabled = previousGlobalSettingsSnapshot.Get<bool>("screenshots.enabled");
            var newScreenshotsEnabled = ctrlEnableScreenshots.State == NSCellStateValue.On;

            // WillClose is a void event handler, so the updater is obtained and later committed by
            // waiting synchronously; the using block disposes it after the commit.
            using (IGlobalAppSettingsUpdater globalAppSettingsUpdater = _globalAppSettings.GetUpdaterAsync().Result)
            {
                globalAppSettingsUpdater.Update("automaticVersionCheck.enabled", ctrlCheckForUpdates.State == NSCellStateValue.On);
                globalAppSettingsUpdater.Update("screenshots.enabled", ctrlEnableScreenshots.State == NSCellStateValue.On);
                // Rebuilt from the kept settings with only the capture mode replaced: index 0
                // gives single screen and any other index, including -1 when nothing is selected,
                // gives all screens.
                globalAppSettingsUpdater.SetTrackingScreenshotsSettings(new TrackerScreenshotSettings(cbScreenshotCaptureMode.SelectedIndex == 0 ? Oblatix.ManicTime.Shared.UserSettings.Dto.Common.ScreenCaptureMode.SingleScreen : Oblatix.ManicTime.Shared.UserSettings.Dto.Common.ScreenCaptureMode.AllScreens,
                    _screenshotSettings.Format, _screenshotSettings.Quality, _screenshotSettings.ResolutionScale,
                    _screenshotSettings.Interval, _screenshotSettings.DoNotObserveApplicationChange, _screenshotSettings.TooltipDisplay,
                    _screenshotSettings.ProcessWhitelist, _screenshotSettings.ProcessBlacklist));

                globalAppSettingsUpdater.SetPrivacyAndNotificationsComingFromAwayNotification(cbShowAwayViewAfterInactivity.State == NSCellStateValue.On);
                globalAppSettingsUpdater.SetObserveApplicationPreventingSleep(cbObserveApplicationPreventSleep.State == NSCellStateValue.On);

                // Text that does not parse, or falls outside 1 to 120, is dropped and the stored
                // value stays: "0" or "121" leave it unchanged, while "45" saves 45.
                if (int.TryParse(txtAwayAfterXMinutesOfInactivity.StringValue, out var minutesOfInactivity))
                {
                    if (minutesOfInactivity > 0 && minutesOfInactivity <= 120)
                    {
                        globalAppSettingsUpdater.SetAwayWhenInactiveFor(minutesOfInactivity);
                    }
                }

                // Server publishing and the screenshot folder are touched only when the switch
                // actually changed, not on every close.
                if(newScreenshotsEnabled != previousScreenshotsEnabled)
                {
                    // With a server configured, a copy with screenshot publishing set to the new
                    // state is staged; with no server the null-conditional gives null and nothing
                    // is written.
                    SettingsServer publishServer = previousGlobalSettingsSnapshot.GetServer()?.SetPublishScreenshots(newScreenshotsEnabled);

                    if(publishServer is not null)
                    {
                        globalAppSettingsUpdater.SetServer(publishServer);
                    }

                    string screenshotsFolder = _screenshotStore.GetRootDirectory();

                    // Turning screenshots off deletes the whole screenshot root folder
                    // recursively, before the commit; turning them on leaves the folder as it is.
                    if (!newScreenshotsEnabled && System.IO.Directory.Exists(screenshotsFolder))
                    {
                        System.IO.Directory.Delete(screenshotsFolder, true);
                    }
                }

                // Nothing staged above is saved until this commit completes.
                globalAppSettingsUpdater.CommitAsync(CancellationToken.None).Wait();
            }

            // Applied after the commit and outside the updater, since run-at-load belongs to the
            // startup service.
            this._runAtLoadService.SetRunAtLoad(ctrlStartOnStartup.State == NSCellStateValue.On);
            
            if (ctrlEnableScreenshots.State == NSCellStateValue.On)
            {
                // Runs whenever screenshots are on at close, not only when they were just enabled;
                // its result is not used here.
                CheckScreenshotsPermissions.CanTakeScreenshot();
            }

            // The window is hidden, then disposed along with this controller, so a controller is
            // used for one opening only.
            Window.OrderOut(this);
            Window.Dispose();
            Dispose();
        }
    }
}
