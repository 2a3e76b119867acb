/*
 * Registers an AppKit view under its class name so it can be created from a nib or a native
 * handle; both constructors call Initialize, which is empty.
 */
using System;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.LocalLicenseView
{
    [Register(nameof(LocalLicenseView))]
    public class LocalLicenseView : AppKit.NSView, IConfigurationWizardView
    {
        public LocalLicenseView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public LocalLicenseView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }
    }
}
