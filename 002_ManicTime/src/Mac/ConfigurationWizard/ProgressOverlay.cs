/*
 * Shows a gray, half-transparent overlay with a spinner and Cancel button over a given view while
 * work runs. SetRefreshing(true) builds the overlay and adds it to the view; SetRefreshing(false)
 * stops the spinner, removes the overlay and disposes its controls. The spinner field doubles as
 * the shown flag, so repeated calls with the same value do nothing, and a lock serializes calls.
 * Pressing Cancel raises OnProgressCancelled.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace ManicTime.Mac.ConfigurationWizard
{
  internal class ProgressOverlay : IDisposable
  {
    /// <summary>
    /// Starting with an empty handler means raising the event never meets a null delegate.
    /// </summary>
    public event EventHandler OnProgressCancelled = (sender, args) => { };

    private readonly NSView _view;
    private readonly object _syncRoot = new object();

    private NSProgressIndicator _spinner;
    private NSView _overlayView;
    private NSButton _btnCancel;

    public ProgressOverlay(NSView view)
    {
      _view = view;
    }

    public void SetRefreshing(bool value)
    {
      lock (_syncRoot)
      {
        if (!value)
        {
          if (_spinner == null)
          {
            return;
          }

          // The overlay, spinner and button are released here; the next show builds new ones.
          _spinner.StopAnimation(null);
          _overlayView?.RemoveFromSuperview();
          _btnCancel.Activated -= BtnCancelOnActivated;
          _btnCancel.Dispose();
          _overlayView?.Dispose();
          _spinner.Dispose();
          _spinner = null;
          _overlayView = null;
          _btnCancel = null;
          return;
        }

        if (_spinner != null)
        {
          return;
        }

        // Each show builds a new overlay; the one removed earlier was released.
        _overlayView = null;

        nfloat width = _view.Bounds.Width;
        nfloat height = _view.Bounds.Height;

        // NoInputNSView swallows mouse-down, so clicks on the overlay stop there.
        _overlayView = new NoInputNSView();
        // Width and height equal the host bounds, so both offsets are zero and the overlay covers
        // the whole view; the resizing mask keeps it covering after resizes.
        _overlayView.Frame = new CGRect((_view.Bounds.Width - width) * 0.5, (_view.Bounds.Height - height) * 0.5, width, height);
        _overlayView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
        _overlayView.WantsLayer = true;
        _overlayView.Layer.CornerRadius = 0;

        CGColor color = new CGColor(NSColor.Gray.CGColor, 0.5f);
        _overlayView.Layer.BackgroundColor = color;

        int spinnerWidth = 20;
        int spinnerHeight = 20;
        _spinner = new NSProgressIndicator(new CGRect(
        (_overlayView.Bounds.Width - spinnerWidth) * 0.5,
        (_overlayView.Bounds.Height - spinnerHeight) * 0.5, spinnerWidth, spinnerHeight));
        _spinner.Indeterminate = true;
        _spinner.Style = NSProgressIndicatorStyle.Spinning;

        _btnCancel = new NSButton(new CGRect(0, 0, 75, 35));
        _btnCancel.Title = "Cancel";
        _btnCancel.Activated += BtnCancelOnActivated;

        NSEdgeInsets pad = new NSEdgeInsets(
            10, 
            0, 
            10, 
            0 
        );

        // With the 20×20 spinner, the 75×35 button and 10-point top and bottom padding, the box is
        // max(20, 75) = 75 wide and 20 + 35 + 20 = 75 high; on a 400×300 host it is placed at
        // (162.5, 112.5).
        double boxWidth = Math.Max(_spinner.Bounds.Width, _btnCancel.Bounds.Width) + pad.Left + pad.Right;
        nfloat boxHeight = _spinner.Bounds.Height + _btnCancel.Bounds.Height + pad.Top + pad.Bottom;

        NSStackView stackView = new NSStackView(new CGRect((_overlayView.Bounds.Width - boxWidth) * 0.5, (_overlayView.Bounds.Height - boxHeight) * 0.5, boxWidth, boxHeight));
        stackView.Orientation = NSUserInterfaceLayoutOrientation.Vertical;
        stackView.AddView(_spinner, NSStackViewGravity.Center);
        stackView.AddView(_btnCancel, NSStackViewGravity.Center);
        stackView.WantsLayer = true;
        stackView.Layer.BackgroundColor = NSColor.DarkGray.CGColor;
        stackView.EdgeInsets = pad;
        stackView.Layer.BorderWidth = 1;
        stackView.Layer.BorderColor = NSColor.LightGray.CGColor;

        _spinner.StartAnimation(null);

        _overlayView.AddSubview(stackView);
        _view.AddSubview(_overlayView);
      }
    }

    private void BtnCancelOnActivated(object sender, EventArgs eventArgs)
    {
      OnProgressCancelled(this, eventArgs);
    }

    public void Dispose()
    {
      // The host view passed to the constructor is disposed along with the controls.
      _view?.Dispose();
      _spinner?.Dispose();
      _overlayView?.Dispose();
      if (_btnCancel != null)
      {
        _btnCancel.Activated -= BtnCancelOnActivated;
      }

      _btnCancel?.Dispose();
    }
  }
}
