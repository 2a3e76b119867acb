/*
 * View model for one recent tag set, holding its tags, notes, order, color and billable flag.
 */
using CoreGraphics;
using Oblatix.ManicTime.Shared.Helpers;
namespace ManicTime.Mac;

public class RecentTagViewModel
{
  public string[] Tags { get; set; }

  /// <summary>
  /// Joins the tags with ", ", so the tags a and b give "a, b".
  /// </summary>
  public string DisplayName { get { return String.Join(", ", Tags); } }

  public string Notes { get; set; }

  public string NotesDisplay { get; }

  public int Order { get; set; }

  public CGColor Color { get; set; }

  public bool IsBillable { get; set; }

  public RecentTagViewModel(string[] tags, string notes, int order, int color, bool isBillable)
  {
    Tags = tags;
    Notes = notes;
    Order = order;
    // The packed color is split into alpha, red, green and blue parts, each divided by 255 to fit
    // CGColor's 0 to 1 range; 128 becomes about 0.502.
    ColorHelper.GetArgbValues(color, out var a, out var r, out var g, out var b);
    Color = new CGColor(r / 255f, g / 255f, b / 255f, a / 255f);
    IsBillable = isBillable;
    // NotesDisplay is computed only here, so a later change to Notes does not update it.
    NotesDisplay = GetNotesDisplay(notes);
  }

  private string GetNotesDisplay(string notes)
  {
    if (String.IsNullOrEmpty(notes)) return notes;
    // A 60-character note becomes its first 50 characters plus "...", 53 characters in all. A note
    // of exactly 50 characters is kept as it is.
    return notes.Length > 50 ? notes.Substring(0, 50) + "..." : notes;
  }
}
