/*
 * Supplies a combo box's items from a fixed set of tag strings, sorted once on construction.
 * Lookup and completion clean the typed text first and match case-insensitively: an unknown value
 * gives index -1, and completion returns the alphabetically first entry starting with the text, or
 * null. For example, "me" against "Email" and "Meeting" completes to "Meeting".
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using Oblatix.ManicTime.Shared.Helpers;

namespace ManicTime.Mac
{
	public class ComboBoxTagDataSource : NSComboBoxDataSource
	{
		private string[] _joinedTags;

		public ComboBoxTagDataSource(string[] joinedTags)
		{
			_joinedTags = joinedTags.OrderBy(t => t).ToArray();
		}

		public override nint ItemCount(NSComboBox comboBox)
		{
			return _joinedTags.Length;
		}

		public override NSObject ObjectValueForItem(NSComboBox comboBox, nint index)
		{
			return new NSString(_joinedTags[index]);
		}

		public override nint IndexOfItem(NSComboBox comboBox, string value)
		{
			var cleanedValue = StringExtension.CleanTagString(value);
			return Array.FindIndex(_joinedTags, t => t.EqualsIgnoringCase(cleanedValue));
		}

		public override string CompletedString(NSComboBox comboBox, string uncompletedString)
		{
			var cleanedValue = StringExtension.CleanTagString(uncompletedString);
			return _joinedTags.FirstOrDefault(t => t.StartsWith(cleanedValue, StringComparison.OrdinalIgnoreCase));
		}
	}
}
