/*
 * Controls a window that asks the user to grant accessibility permission. The open-settings button
 * shows the Privacy Accessibility pane, through a URL when the reported OS major version is 13 or
 * higher and through an AppleScript otherwise. Both buttons close the window, and a checked "don't
 * show again" box is saved to the global settings as tracking.dontShowAccessibilityView. Closing
 * hides the window and disposes both the window and this controller.
 */
using AppKit;
using Foundation;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using System;
using System.Threading.Tasks;

namespace ManicTime.Mac.AssistiveView
{
    [Register("AssistiveViewController")]
    public class AssistiveViewController : NSWindowController
    {
        public AssistiveViewController(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public AssistiveViewController(NSCoder coder) : base(coder) { }

        /// <summary>
        /// Loads the nib named AssistiveView; the settings object is used only to save the checkbox
        /// on close.
        /// </summary>
        public AssistiveViewController(GlobalAppSettings globalAppSettings) : base("AssistiveView")
        {
            _globalAppSettings = globalAppSettings;
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            // After WillClose the window and the controller are both disposed, so nothing on this
            // controller may be used once the window closes.
            Window.WillClose += (s, e) =>
            {
                Window.OrderOut(this);
                Window.Dispose();
                Dispose();
            };
        }

        public new AssistiveView Window => (AssistiveView)base.Window;

        private const string _openPrivacyScript =
            "tell application \"System Preferences\"\n" +
            "    set securityPane to pane id \"com.apple.preference.security\"\n" +
            "    tell securityPane to reveal anchor \"Privacy_Accessibility\"\n" +
            "    activate\n" +
            "end tell";

        private readonly GlobalAppSettings _globalAppSettings;

        [Action("btnOnOpenSettings:")]
        private void btnOnOpenSettings(NSObject sender)
        {
            try
            {
                // For example, a reported major version of 13 or 14 opens the URL, while 12 runs
                // the script through System Preferences.
                if (Environment.OSVersion.Version.Major >= 13)
                {
                    NSWorkspace.SharedWorkspace.OpenUrl(NSUrl.FromString("x-apple.systempreferences:com.apple.preference.security?Privacy_Accessibility"));
                }
                else
                {
                    RunScript(_openPrivacyScript);
                }

                // Reached only when opening the settings did not throw; on an exception the error
                // is logged and the window stays open.
                CloseWindow();
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
            }
        }

        [Action("btnOnSkip:")]
        private void btnOnSkip(NSObject sender)
        {
            CloseWindow();
        }

        private void CloseWindow()
        {
            // The save is started without being awaited, so Close runs at once while the settings
            // update continues in the background.
            if (cbDontShowAgain.State == NSCellStateValue.On)
                UpdateDontShowAgainWindowSetting().Forget();

            Window.Close();
        }

        private void RunScript(string code)
        {
            // Runs the script inside its own autorelease pool. A non-empty error dictionary is
            // only logged together with the script text, and the error object is disposed either
            // way.
            using (new NSAutoreleasePool()) {

                using (var script = new NSAppleScript(code)) {
                    NSDictionary err = null;
                    try {
                        using (script.ExecuteAndReturnError(out err)) {

                            if (err != null && err.Count > 0) {
                                ApplicationLog.WriteError("Error in script: " + code);
                            }
                        }
                    }
                    finally {
                        err?.Dispose();
                    }
                }
            }
        }

        private async Task UpdateDontShowAgainWindowSetting()
        {
            _globalAppSettings.GetSnapshot(null, false);
            // Read before the await: the window may be closed and disposed when the update resumes.
            var dontShowAgain = cbDontShowAgain.State == NSCellStateValue.On;

            using var updater = await _globalAppSettings
                .GetUpdaterAsync(System.Threading.CancellationToken.None)
                .ConfigureAwait(false);

            // CreateIfMissing adds the key if it is absent; nothing is stored until CommitAsync,
            // and the updater is disposed when the method ends.
            updater.Update(
                "tracking.dontShowAccessibilityView",
                dontShowAgain,
                UpdateOptions.CreateIfMissing);

            await updater.CommitAsync(System.Threading.CancellationToken.None).ConfigureAwait(false);
        }

        [Outlet]
        private NSButton cbDontShowAgain { get; set; }

        /// <summary>
        /// Disposes the checkbox outlet and clears it, so a second call does nothing.
        /// </summary>
        private void ReleaseDesignerOutlets()
        {
            if (cbDontShowAgain != null)
            {
                cbDontShowAgain.Dispose();
                cbDontShowAgain = null;
            }
        }
    }
}
