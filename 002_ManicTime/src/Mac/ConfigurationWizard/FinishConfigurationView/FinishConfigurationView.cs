/*
 * Registers an AppKit view with the Objective-C runtime as FinishConfigurationView, the view class
 * for the wizard's final page.
 */
using System;
using AppKit;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.FinishConfigurationView
{
    [Register("FinishConfigurationView")]
    public class FinishConfigurationView : NSView, IConfigurationWizardView
    {
        public FinishConfigurationView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public FinishConfigurationView(NSCoder coder) : base(coder)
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
