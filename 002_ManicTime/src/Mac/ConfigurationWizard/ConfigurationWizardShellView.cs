/*
 * Declares the wizard shell window class, registered with the Objective-C runtime, which only
 * forwards the native handle and coder constructors to NSWindow.
 */
using Foundation;
using ObjCRuntime;
using System;

namespace ManicTime.Mac.ConfigurationWizard
{
    /// <summary>
    /// Register exposes the class under this name so a nib can create it.
    /// </summary>
    [Register ("ConfigurationWizardShellView")]
    public class ConfigurationWizardShellView : AppKit.NSWindow
    {
        public ConfigurationWizardShellView (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public ConfigurationWizardShellView (Foundation.NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib();
        }

        [Action ("onClick:")]
        private void onClick(Foundation.NSObject sender)
        {
        }

        private void ReleaseDesignerOutlets ()
        {
        }
    }
}
