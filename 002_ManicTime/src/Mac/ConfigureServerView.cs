/*
 * An empty NSView subclass registered with the Objective-C runtime so a nib can create it through
 * either native constructor.
 */
using AppKit;
using Foundation;

namespace ManicTime.Mac;

[Register ("ConfigureServerView")]
public class ConfigureServerView
    : NSView
{
    public ConfigureServerView (IntPtr handle)
        : base (handle)
    {
        Initialize ();
    }

    [Export ("initWithCoder:")]
    public ConfigureServerView (NSCoder coder)
        : base (coder)
    {
        Initialize ();
    }

    void Initialize ()
    {
    }
}
