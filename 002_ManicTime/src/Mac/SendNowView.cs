/*
 * An empty NSView subclass registered for nib loading; both native constructors call an Initialize
 * hook that does nothing.
 */
using AppKit;
using Foundation;
using System;
using System.CodeDom.Compiler;

namespace ManicTime.Mac;

[Register("SendNowView")]
public class SendNowView
    : NSView
{
    public SendNowView(IntPtr handle)
        : base(handle)
    {
        Initialize();
    }

    [Export("initWithCoder:")]
    public SendNowView(NSCoder coder)
        : base(coder)
    {
        Initialize();
    }

    void Initialize()
    {
    }
}
