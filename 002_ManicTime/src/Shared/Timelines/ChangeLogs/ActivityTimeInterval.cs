using System;

namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs
{
    public class ActivityTimeInterval
    {
        private ActivityTimeInterval(DateTimeOffset start, DateTimeOffset end)
        {
            Start = start;
            End = end;
        }

        public DateTimeOffset Start { get; }

        public DateTimeOffset End { get; }

        /// <summary>Null unless the interval ends after it starts.</summary>
        public static ActivityTimeInterval CreateValidOrNull(DateTimeOffset start, DateTimeOffset end)
            => end > start ? new ActivityTimeInterval(start, end) : null;
    }
}
