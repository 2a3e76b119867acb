using Foundation;

namespace ManicTime.Mac
{
    partial class PreferencesViewController
    {
        [Outlet]
        AppKit.NSButton cbObserveApplicationPreventSleep { get; set; }

        [Outlet]
        AppKit.NSComboBox cbScreenshotCaptureMode { get; set; }

        [Outlet]
        AppKit.NSButton cbShowAwayViewAfterInactivity { get; set; }

        [Outlet]
        AppKit.NSButton ctrlCheckForUpdates { get; set; }

        [Outlet]
        AppKit.NSButton ctrlEnableScreenshots { get; set; }

        [Outlet]
        AppKit.NSButton ctrlStartOnStartup { get; set; }

        [Outlet]
        AppKit.NSTextField txtAwayAfterXMinutesOfInactivity { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (cbScreenshotCaptureMode != null)
            {
                cbScreenshotCaptureMode.Dispose();
                cbScreenshotCaptureMode = null;
            }

            if (cbShowAwayViewAfterInactivity != null)
            {
                cbShowAwayViewAfterInactivity.Dispose();
                cbShowAwayViewAfterInactivity = null;
            }

            if (ctrlCheckForUpdates != null)
            {
                ctrlCheckForUpdates.Dispose();
                ctrlCheckForUpdates = null;
            }

            if (ctrlEnableScreenshots != null)
            {
                ctrlEnableScreenshots.Dispose();
                ctrlEnableScreenshots = null;
            }

            if (ctrlStartOnStartup != null)
            {
                ctrlStartOnStartup.Dispose();
                ctrlStartOnStartup = null;
            }

            if (txtAwayAfterXMinutesOfInactivity != null)
            {
                txtAwayAfterXMinutesOfInactivity.Dispose();
                txtAwayAfterXMinutesOfInactivity = null;
            }

            if (cbObserveApplicationPreventSleep != null)
            {
                cbObserveApplicationPreventSleep.Dispose();
                cbObserveApplicationPreventSleep = null;
            }
        }
    }
}
