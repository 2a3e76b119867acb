/*
 * Prepares values for export. Text line breaks become single "\n": CRLF is replaced first so it
 * yields one newline, not two, and null stays null. Dates become plain DateTime, and durations
 * either pass through or come from a date's time of day.
 */
using System;

namespace ManicTime.Mac
{
	public class ExportTableGeneratorFormatter
	{
		public string GetStringValue(string value)
		{
			return value?
					   .Replace("\r\n", "\n")
					   .Replace("\r", "\n");
		}

		public DateTime FormatAsDateTime(DateTimeOffset dateTimeOffset)
			=> dateTimeOffset.DateTime;

		public DateTime FormatAsDateTime(DateTime dateTime)
			=> dateTime;

		public TimeSpan FormatAsDuration(TimeSpan duration)
			=> duration;

		public TimeSpan FormatAsDuration(DateTime dateTime)
	        => dateTime.TimeOfDay;

		public TimeSpan FormatAsDuration(DateTimeOffset dateTimeOffset)
            => dateTimeOffset.TimeOfDay;
	}
}
