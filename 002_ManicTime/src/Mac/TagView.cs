/*
 * View class registered for nibs; its constructors run an empty Initialize.
 */
using AppKit;
using Foundation;

namespace ManicTime.Mac;

[Register("TagView")]
public class TagView : NSView
{
  #region Constructors

  public TagView(IntPtr handle) : base(handle)
  {
    Initialize();
  }
  [Export("initWithCoder:")]
  public TagView(NSCoder coder) : base(coder)
  {
    Initialize();
  }

  void Initialize()
  {
  }

  #endregion
}
