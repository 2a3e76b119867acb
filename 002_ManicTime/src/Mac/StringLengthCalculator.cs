/*
 * Measures how wide a tag button has to be for its text.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace ManicTime.Mac;

public static class StringLengthCalculator
{
  public static nfloat GetStringWidth(string text, nfloat maxWidth)
  {
    // The text is set in the bold system font at size 12.
    NSAttributedString attributedString = new NSAttributedString(text, NSFont.BoldSystemFontOfSize(12), null, null, null, null, null, 0L, 0L, null, 0.0f, null, null, false, null, NSLigatureType.Default, 0.0f, 0.0f, 0.0f, 0.0f, null, null, 0, null, null, false, NSTextLayoutOrientation.Horizontal, null, NSSpellingState.None);
    // The text is measured within maxWidth and a height of 21, and 20 is added for padding. A text
    // measuring 60 wide gives 80.
    return attributedString.BoundingRectWithSize(new CGSize(maxWidth, 21), NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.UsesFontLeading).Width + 20;
  }
}
