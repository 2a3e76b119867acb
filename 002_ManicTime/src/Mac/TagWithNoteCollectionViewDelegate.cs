/*
 * Sets each recent-tag row to the full usable width, with a height that grows with the number of
 * lines its tags wrap onto.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using System;
using System.Linq;
namespace ManicTime.Mac;

public class TagWithNoteCollectionViewDelegate : NSCollectionViewDelegateFlowLayout
{
  public override CGSize SizeForItem(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout,
    NSIndexPath indexPath)
  {
    var recentTag = ((RecentTagsDataSource)collectionView.DataSource).RecentTags[indexPath.Item];
    // The usable width is the collection view's width minus 32.
    var availableWidth = collectionView.Bounds.Width - 32;
    // The tag widths (each already padded by 20), 5 per tag and the BILLABLE width when billable
    // are summed, divided by the usable width, rounded up and multiplied by 25. Example: with a
    // usable width of 300 and tags 100 and 120 wide, the total is 230, which rounds up to 1 line,
    // or 25.
    var calculatedRows =
      Math.Ceiling((recentTag.Tags.Sum(x => (double)StringLengthCalculator.GetStringWidth(x, availableWidth)) +
                    recentTag.Tags.Length * 5 +
                    (double)(recentTag.IsBillable ? StringLengthCalculator.GetStringWidth("BILLABLE", availableWidth) : 0)) / (double)availableWidth) *
      25;
    // The extra 22 leaves room below the tags, so one line of tags gives a height of 47.
    return new CGSize((double)availableWidth, calculatedRows + 22);
  }
}
