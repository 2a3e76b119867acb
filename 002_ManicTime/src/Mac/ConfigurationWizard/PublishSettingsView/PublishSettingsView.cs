/*
 * Registers an AppKit view under the Objective-C name PublishSettingsView as a configuration
 * wizard page; both native constructors only call an empty Initialize, so it adds nothing beyond
 * NSView.
 */
using System;
using AppKit;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.PublishSettingsView
{
    [Register ("PublishSettingsView")]
    public class PublishSettingsView : NSView, IConfigurationWizardView
    {
        public PublishSettingsView(nint handle) : base(handle)
        {
            Initialize ();
        }

        [Export ("initWithCoder:")]
        public PublishSettingsView(NSCoder coder) : base (coder)
        {
            Initialize ();
        }

        void Initialize ()
        {
        }
    }
}
