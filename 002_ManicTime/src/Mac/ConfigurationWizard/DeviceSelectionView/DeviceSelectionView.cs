/*
 * Registers an AppKit view with the Objective-C runtime as DeviceSelectionView so interface files
 * can create it as a configuration wizard page.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView
{
    [Register("DeviceSelectionView")]
    public class DeviceSelectionView : NSView, IConfigurationWizardView
    {
        public DeviceSelectionView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public DeviceSelectionView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Both native construction paths, from a handle and from a coder, end here.
        /// </summary>
        private void Initialize()
        {
        }
    }
}
