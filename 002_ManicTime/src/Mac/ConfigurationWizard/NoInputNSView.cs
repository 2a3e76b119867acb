/*
 * View whose empty MouseDown override swallows clicks instead of passing them on.
 */
using AppKit;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard
{
  internal class NoInputNSView : NSView
  {
    public override void MouseDown(NSEvent theEvent)
    {
    }
  }
}
