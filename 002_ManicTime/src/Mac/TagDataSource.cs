/*
 * Supplies the cells of a tag collection view: one button per tag, plus a billable label added at
 * the end when the set is billable.
 */
using AppKit;
using Oblatix.ManicTime.Shared.Tags.Labels;
using Foundation;
namespace ManicTime.Mac;

public class TagDataSource : NSCollectionViewDataSource
{
  private string[] _tags;
  public string[] Tags => _tags;
  public TagDataSource(string[] tags, bool billable)
  {
    // The billable label is appended after the tags, so it always shows last and counts in the
    // item total.
    if (!billable)
    {
      _tags = tags;
    }
    else
    {
      var tagsList = tags.ToList();
      tagsList.Add(TagLabels.Billable);
      _tags = tagsList.ToArray();
    }
  }
  public override NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath)
  {
    var tag = _tags[indexPath.Item];
    // The match ignores case and uses the invariant culture. Any tag that equals the billable
    // label, even one the user typed, gets the label cell instead of a button.
    if (String.Compare(tag, TagLabels.Billable, StringComparison.InvariantCultureIgnoreCase) != 0)
    {
      var viewObject = collectionView.MakeItem("TagView", indexPath) as TagViewController;
      viewObject.Initialize(tag);
      return viewObject;
    }
    else
    {
      // The label cell only works for this collection view if a "TagLabelView" item is registered
      // with it.
      var viewObject = collectionView.MakeItem("TagLabelView", indexPath) as TagLabelViewController;
      viewObject.Initialize(tag);
      return viewObject;
    }
  }

  public override nint GetNumberofItems(NSCollectionView collectionView, nint section)
  {
    return _tags.Length;
  }
}
