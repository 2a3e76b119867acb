/*
 * Collection view item for one recent tag set: a color button, a notes button and a nested
 * collection view of its tags. Initialize(RecentTagViewModel) fills all three, giving the nested
 * view a fresh TagDataSource and TagCollectionViewDelegate each time. The color button publishes
 * the whole view model, and the notes button publishes the full notes. Dispose tears down the
 * nested data source, because this item created it.
 */
using AppKit;
using Foundation;
using ObjCRuntime;
using System;
using ManicTime.Client.Tracker.Mac;

namespace ManicTime.Mac;

[Register("TagWithNoteViewController")]
public class TagWithNoteViewController : NSCollectionViewItem
{
  private IObserver<TagWindowRecentTagSelectedEvent> _tagWindowTagSelected;
  private IObserver<TagWindowNotesSelectedEvent> _tagWindowNotesSelected;
  private RecentTagViewModel _recentTag;
  #region Computed Properties
  public new TagWithNoteView View
  {
    get { return (TagWithNoteView)base.View; }
  }
  #endregion

  #region Constructors
  public TagWithNoteViewController(IntPtr handle) : base(handle)
  {
    Initialize();
  }

  [Export("initWithCoder:")]
  public TagWithNoteViewController(NSCoder coder) : base(coder)
  {
    Initialize();
  }

  public TagWithNoteViewController() : base("TagWithNoteView", NSBundle.MainBundle)
  {
    Initialize();
  }

  void Initialize()
  {
    // Both observers are resolved through AppDelegate.ServiceLocator when the item is constructed,
    // so that locator must be ready first.
    _tagWindowTagSelected = AppDelegate.ServiceLocator.GetInstance<IObserver<TagWindowRecentTagSelectedEvent>>();
    _tagWindowNotesSelected = AppDelegate.ServiceLocator.GetInstance<IObserver<TagWindowNotesSelectedEvent>>();
  }

  public void Initialize(RecentTagViewModel recentTag)
  {
    _recentTag = recentTag;
    // A reused item gets a new data source and delegate here, which replace those from its
    // previous tag set.
    cvTags.DataSource = new TagDataSource(recentTag.Tags, recentTag.IsBillable);
    cvTags.Delegate = new TagCollectionViewDelegate();
    // With null or empty notes the notes button is hidden, so it can't be clicked.
    if (String.IsNullOrEmpty(recentTag.Notes))
    {
      btnNotes.Hidden = true;
    }
    else
    {
      btnNotes.Hidden = false;
      
      // Removes line breaks (any of "\n", "\r" and their pairs) and tabs.
      var notes = recentTag.Notes.Replace("\n", "").Replace("\r", "").Replace("\t", "");
      // The title is cut at 45 characters with no ellipsis; for example, "a\r\nb" shows as "ab".
      // The full notes stay in _recentTag.
      btnNotes.Title = notes.Length <= 45 ? notes : notes.Substring(0, 45);
    }

    btnColor.Bordered = false;
    btnColor.BezelStyle = NSBezelStyle.RegularSquare;
    // The button needs a backing layer before its background can show the tag color, and it has no
    // border or bezel to cover that color.
    btnColor.WantsLayer = true;
    btnColor.Layer.BackgroundColor = recentTag.Color;
  }

  #endregion

  protected override void Dispose(bool disposing)
  {
    if (cvTags != null)
    {
      // The nested data source belongs to this item, so it is disposed here, and the delegate is
      // detached before the base class disposes.
      cvTags.DataSource?.Dispose();
      cvTags.Delegate = null;
    }

    base.Dispose(disposing);
  }

  [Outlet]
  private NSButton btnColor { get; set; }

  [Outlet]
  private NSButton btnNotes { get; set; }

  [Outlet]
  private NSCollectionView cvTags { get; set; }

  [Action("OnBtnColorClick:")]
  private void OnBtnColorClick(NSObject sender)
  {
    // The whole view model is published, with its tags, notes, color and billable flag.
    _tagWindowTagSelected.OnNext(new TagWindowRecentTagSelectedEvent(_recentTag));
  }

  [Action("OnBtnNotes:")]
  private void OnBtnNotes(NSObject sender)
  {
    // The full notes are sent, not the shortened button title.
    _tagWindowNotesSelected.OnNext(new TagWindowNotesSelectedEvent(_recentTag.Notes));
  }

  /// <summary>
  /// Disposes each outlet that is set and then sets it to null, so it is released only once.
  /// </summary>
  private void ReleaseDesignerOutlets()
  {
    if (btnColor != null)
    {
      btnColor.Dispose();
      btnColor = null;
    }

    if (cvTags != null)
    {
      cvTags.Dispose();
      cvTags = null;
    }

    if (btnNotes != null)
    {
      btnNotes.Dispose();
      btnNotes = null;
    }
  }
}
