/*
 * Window class registered with the Objective-C runtime as AssistiveView, with the handle and coder
 * constructors needed when the window is created from a nib.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;

namespace ManicTime.Mac.AssistiveView
{
    [Register("AssistiveView")]
    public class AssistiveView : NSWindow
    {
        public AssistiveView(IntPtr handle) : base(handle) { }

        [Export("initWithCoder:")]
        public AssistiveView(NSCoder coder) : base(coder){}

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
    }
}
