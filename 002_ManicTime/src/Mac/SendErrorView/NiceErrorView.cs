/*
 * Declares the native window class for the friendly error dialog, registered with the Objective-C
 * runtime, which only passes handle and coder construction to NSWindow.
 */
using Foundation;
using ObjCRuntime;
using System;

namespace ManicTime.Mac.SendErrorView
{
    [Register ("NiceErrorView")]
    public class NiceErrorView : AppKit.NSWindow
    {
        public NiceErrorView (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public NiceErrorView (NSCoder coder) : base (coder)
        {
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib();
        }
    }
}
