/*
 * Collection view item that shows one tag as a button. Clicking the button publishes a
 * TagWindowSingleTagSelectedEvent carrying that tag. Every constructor resolves the event observer
 * through the service locator, and Initialize(string) must then supply the tag before a click can
 * report it.
 */
using AppKit;
using Foundation;
using ObjCRuntime;
using System;
using ManicTime.Client.Tracker.Mac;

namespace ManicTime.Mac;

[Register("TagViewController")]
public class TagViewController : NSCollectionViewItem
{
  private IObserver<TagWindowSingleTagSelectedEvent> _tagWindowSingleTagSelected;
  private string _tag;
  #region Computed Properties
  public new TagView View
  {
    get { return (TagView)base.View; }
  }
  #endregion

  #region Constructors
  public TagViewController(IntPtr handle) : base(handle)
  {
    Initialize();
  }

  [Export("initWithCoder:")]
  public TagViewController(NSCoder coder) : base(coder)
  {
    Initialize();
  }

  public TagViewController() : base("TagView", NSBundle.MainBundle)
  {
    Initialize();
  }

  void Initialize()
  {
    // The observer comes from AppDelegate.ServiceLocator, so that locator must be set up before
    // any item is created.
    _tagWindowSingleTagSelected = AppDelegate.ServiceLocator.GetInstance<IObserver<TagWindowSingleTagSelectedEvent>>();
  }

  public void Initialize(string tag)
  {
    // The tag is stored apart from the button title, so a click sends exactly this string.
    _tag = tag;
    btnTag.Title = tag;
  }

  #endregion

  [Outlet]
  private NSButton btnTag { get; set; }

  [Action("OnBtnTagClick:")]
  private void OnBtnTagClick(NSObject sender)
  {
    // If Initialize(string) has not run, the event carries a null tag.
    _tagWindowSingleTagSelected.OnNext(new TagWindowSingleTagSelectedEvent(_tag));
  }

  /// <summary>
  /// Disposes the button outlet and sets it to null.
  /// </summary>
  private void ReleaseDesignerOutlets()
  {
    if (btnTag != null)
    {
      btnTag.Dispose();
      btnTag = null;
    }
  }
}
