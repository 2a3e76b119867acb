/*
 * Collection view item that shows the billable marker in a tag list; TagDataSource uses it for the
 * billable entry.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using System;

namespace ManicTime.Mac;

[Register("TagLabelViewController")]
public class TagLabelViewController : NSCollectionViewItem
{
  #region Computed Properties
  /// <summary>
  /// The cast assumes the nib's root view is a TagLabelView.
  /// </summary>
  public new TagLabelView View
  {
    get { return (TagLabelView)base.View; }
  }
  #endregion

  #region Constructors
  public TagLabelViewController(IntPtr handle) : base(handle)
  {
    Initialize();
  }

  [Export("initWithCoder:")]
  public TagLabelViewController(NSCoder coder) : base(coder)
  {
    Initialize();
  }

  public TagLabelViewController() : base("TagLabelView", NSBundle.MainBundle)
  {
    Initialize();
  }

  void Initialize()
  {
  }

  public void Initialize(string tag)
  {
    // The label always reads Billable, whatever text is passed in.
    lblTagLabel.StringValue = "Billable";
  }

  #endregion

  [Outlet]
  private NSTextField lblTagLabel { get; set; }

  /// <summary>
  /// Disposes the label outlet and sets it to null, so it is released only once.
  /// </summary>
  private void ReleaseDesignerOutlets()
  {
    if (lblTagLabel != null)
    {
      lblTagLabel.Dispose();
      lblTagLabel = null;
    }
  }
}
