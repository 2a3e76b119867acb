/*
 * A view sized to another view's frame that hands mouse-down events to a handler, falling back to
 * normal NSView handling when the handler returns false.
 */
using AppKit;
using Foundation;

namespace ManicTime.Mac;

internal class MouseHandlerNSViewOverlay
    : NSView
{
    private readonly Func<NSEvent, bool> _clickHandler;

    public MouseHandlerNSViewOverlay(NSView viewToOverlay, Func<NSEvent, bool> clickHandler)
    {
        _clickHandler = clickHandler;
        Frame = viewToOverlay.Frame;
    }

    /// <summary>
    /// Accepting the first mouse lets a click act even when the window is not key.
    /// </summary>
    public override bool AcceptsFirstMouse(NSEvent theEvent)
    {
        return true;
    }

    public override void MouseDown(NSEvent theEvent)
    {
        if (_clickHandler(theEvent))
            return;
        base.MouseDown(theEvent);
    }
}
