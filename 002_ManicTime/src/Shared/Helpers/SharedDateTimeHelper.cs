using System;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.Time;

namespace Oblatix.ManicTime.Shared.Helpers
{
    public static class SharedDateTimeHelper
    {
        /// <summary>The user's working day at an instant: its local date, less the day start shift.</summary>
        public static Date Date(DateTimeOffset utcDateTime, DayStartShift dayStartShift)
            => new Date(DateOnly.FromDateTime(utcDateTime.ToLocalTime().DateTime - dayStartShift.Offset));
    }
}
