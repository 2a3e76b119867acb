/*
 * An AppKit view registered under its Objective‑C class name so interface files can create it.
 * Both constructors, one for an existing native handle and one for decoding from an archive, run
 * the same empty Initialize.
 */
using System;
using AppKit;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.CloudCredentialsView
{
    /// <summary>
    /// Cloud credentials view
    /// </summary>
    [Register("CloudCredentialsView")]
    public class CloudCredentialsView : NSView, IConfigurationWizardView
    {
        /// <summary>Constructor</summary>
        public CloudCredentialsView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        /// <summary>Constructor</summary>
        [Export("initWithCoder:")]
        public CloudCredentialsView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }
    }
}
