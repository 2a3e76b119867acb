/*
 * View class registered for nibs; both of its constructors run an empty Initialize.
 */
using AppKit;
using Foundation;

namespace ManicTime.Mac;

[Register("TagLabelView")]
public class TagLabelView : NSView
{
  #region Constructors

  public TagLabelView(IntPtr handle) : base(handle)
  {
    Initialize();
  }
  [Export("initWithCoder:")]
  public TagLabelView(NSCoder coder) : base(coder)
  {
    Initialize();
  }

  void Initialize()
  {
  }

  #endregion
}
