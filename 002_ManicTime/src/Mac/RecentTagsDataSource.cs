using AppKit;
using Oblatix.ManicTime.Shared.Helpers;
using Foundation;

namespace ManicTime.Mac;

/// <summary>
/// Supplies the recent-tag rows of the tag window, one TagWithNoteView item per recent tag. Every
/// item handed out is kept once so it can be disposed together with this source.
/// </summary>
public class RecentTagsDataSource : NSCollectionViewDataSource
{
  private RecentTagViewModel[] _recentTags;
  private HashSet<TagWithNoteViewController> _items = new HashSet<TagWithNoteViewController>();
  public RecentTagViewModel[] RecentTags => _recentTags;
  public RecentTagsDataSource(RecentTagViewModel[] recentTags)
  {
    _recentTags = recentTags;
  }
  public override NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath)
  {
    var viewObject = collectionView.MakeItem("TagWithNoteView", indexPath) as TagWithNoteViewController;
    var recentTag = _recentTags[indexPath.Item];
    viewObject.Initialize(recentTag);
    // A reused item is already in the set, so it is kept only once.
    _items.Add(viewObject);
    return viewObject;
  }
  protected override void Dispose(bool disposing)
  {
    base.Dispose(disposing);
    foreach (var item in _items)
    {
      item.Dispose();
    }
  }

  /// <summary>
  /// One item per recent tag; the section argument is ignored, so the view is treated as
  /// single-section.
  /// </summary>
  public override nint GetNumberofItems(NSCollectionView collectionView, nint section)
  {
    return _recentTags.Length;
  }
}
