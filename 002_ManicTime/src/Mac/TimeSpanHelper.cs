/*
 * Formats a duration using its two largest units. For example, 1 day 3 hours gives "1d 3h", 2
 * hours 5 minutes gives "2h 5m", and 4 minutes 7 seconds gives "4m 7s", or "4m" when showSeconds
 * is false.
 */
using System;

namespace ManicTime.Mac
{
    public static class TimeSpanHelper
    {
        public static string ToShortLocalizedString(this TimeSpan timeSpan, bool showSeconds = true)
        {
			if (timeSpan.TotalDays >= 1)
			{
				return String.Format("{0}d {1}h", timeSpan.Days, timeSpan.Hours);
			}

            if (timeSpan.TotalHours >= 1)
                return String.Format("{0}h {1}m", timeSpan.Hours, timeSpan.Minutes);

            return String.Format("{0}m{1}", timeSpan.Minutes, showSeconds? " " + timeSpan.Seconds + "s" : "");
        }
    }
}
