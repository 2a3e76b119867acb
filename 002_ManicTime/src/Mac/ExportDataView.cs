/*
 * Window class registered under its own name so it can be created from a nib file.
 */
using AppKit;
using Foundation;
using System;


namespace ManicTime.Mac
{
  [Register("ExportDataView")]
  public class ExportDataView : NSWindow
  {
    #region Constructors
    /// <summary>
    /// This constructor wraps an existing native window handle.
    /// </summary>
    public ExportDataView(IntPtr handle) : base(handle)
    {
    }

    [Export("initWithCoder:")]
    public ExportDataView(NSCoder coder) : base(coder)
    {
    }


    public override void AwakeFromNib()
    {
      base.AwakeFromNib();
    }


    #endregion
  }
}
