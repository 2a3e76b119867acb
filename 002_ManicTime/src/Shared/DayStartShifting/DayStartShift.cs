using System;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.DayStartShifting
{
    /// <summary>How far after midnight the user's day starts: a day shifted by 4 hours runs from 04:00 to 04:00.</summary>
    public readonly record struct DayStartShift(TimeSpan Offset);

    public static class DayStartShiftSettingsExtensions
    {
        public static DayStartShift GetDayStartShift(this IGlobalAppSettingsSnapshot snapshot)
            => new DayStartShift(snapshot.Get<TimeSpan>("general.dayStartShift"));
    }
}
