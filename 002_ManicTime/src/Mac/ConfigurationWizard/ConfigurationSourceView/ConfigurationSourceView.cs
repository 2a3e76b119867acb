/*
 * An AppKit view registered with the Objective‑C runtime for interface loading. It marks itself as
 * a wizard view, and whether it is built from a native handle or decoded from an archive, it runs
 * one empty Initialize.
 */
using System;
using AppKit;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.ConfigurationSourceView
{
    /// <summary>
    /// Configuration source view
    /// </summary>
    [Register("ConfigurationSourceView")]
    public class ConfigurationSourceView : NSView, IConfigurationWizardView
    {
        /// <summary>Constructor</summary>
        public ConfigurationSourceView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        /// <summary>Constructor</summary>
        [Export("initWithCoder:")]
        public ConfigurationSourceView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private void Initialize()
        {
        }
    }
}
