/*
 * View class registered for nibs; both of its constructors run an empty Initialize.
 */
using AppKit;
using Foundation;

namespace ManicTime.Mac;

[Register("TagWithNoteView")]
public class TagWithNoteView : NSView
{
  #region Constructors

  public TagWithNoteView(IntPtr handle) : base(handle)
  {
    Initialize();
  }
  [Export("initWithCoder:")]
  public TagWithNoteView(NSCoder coder) : base(coder)
  {
    Initialize();
  }

  void Initialize()
  {
  }

  #endregion
}
