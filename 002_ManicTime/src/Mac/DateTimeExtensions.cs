using System;
namespace ManicTime.Mac
{
    public static class DateTimeExtensions
    {

        /// <summary>
        /// Puts elapsed time into phrase buckets. The span is taken as its absolute value, so a
        /// time slightly ahead of now reads like one as far behind.
        /// </summary>
        public static string ToAgoString(this DateTime dt)
        {
            var ts = new TimeSpan(Math.Abs(DateTime.UtcNow.Ticks - dt.Ticks));
            double seconds = Math.Abs(ts.TotalSeconds);

            if (seconds < 60)
                return ts.Seconds == 1 ? "one second ago" : ts.Seconds + " seconds ago";

            if (seconds < 120)
                return "a minute ago";

            // 2700 s is 45 minutes. From there up to 90 minutes (5400 s) the text is "an hour
            // ago".
            if (seconds < 2700)
                return ts.Minutes + " minutes ago";

            if (seconds < 5400)
                return "an hour ago";

            if (seconds < 86400)
                return ts.Hours + " hours ago";

            // Covers one to two days (86400 to 172800 s).
            if (seconds < 172800)
                return "yesterday";

            if (seconds < 2592000)
                return ts.Days + " days ago";

            // 31104000 s is 360 days. Months count as 30 days, so 75 days gives "2 months ago".
            if (seconds < 31104000)
            {
                var months = Convert.ToInt32(Math.Floor((double)ts.Days / 30));
                return months <= 1 ? "one month ago" : months + " months ago";
            }

            // Years count as 365 days, so 800 days gives "2 years ago".
            var years = Convert.ToInt32(Math.Floor((double)ts.Days / 365));
            return years <= 1 ? "one year ago" : years + " years ago";
        }
    }
}
