/*
 * Sets the size of each cell in a tag collection view from the width of its tag's text.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
namespace ManicTime.Mac;

public class TagCollectionViewDelegate : NSCollectionViewDelegateFlowLayout
{
  public override CGSize SizeForItem(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, NSIndexPath indexPath)
  {
    // The cast needs the collection view's DataSource to be a TagDataSource. The collection view's
    // width caps the measured width.
    var width = StringLengthCalculator.GetStringWidth(((TagDataSource)collectionView.DataSource).Tags[indexPath.Item], collectionView.Bounds.Width);
    return new CGSize(width, 21);
  }
}
