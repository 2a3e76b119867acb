using System;
using ManicTime.Client.ScheduledTracking;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.ObservableClocks;

namespace ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.TimeLimitedOffTheRecord
{
    public class TimeLimitedOffTheRecordSchedule
    {
        private readonly OffTheRecordStateUpdater _offTheRecordStateUpdater;
        private readonly GlobalAppSettings _appSettings;

        public TimeLimitedOffTheRecordSchedule(OffTheRecordStateUpdater offTheRecordStateUpdater, GlobalAppSettings appSettings)
        {
            _offTheRecordStateUpdater = offTheRecordStateUpdater;
            _appSettings = appSettings;
        }

        /// <summary>Goes off the record for the duration, then back on the record; "until tomorrow" ends when the next working day starts.</summary>
        public void ScheduleForDuration(OffTheRecordForDurationEnum duration)
        {
            var now = ObservableClock.Now;
            var shift = _appSettings.GetSnapshot().GetDayStartShift();
            // Any value other than the two fixed durations means "until tomorrow".
            _offTheRecordStateUpdater.SetUntil(duration switch
            {
                OffTheRecordForDurationEnum.ForFifteenMinutes => now.AddMinutes(15),
                OffTheRecordForDurationEnum.ForOneHour => now.AddHours(1),
                _ => new DateTimeOffset(SharedDateTimeHelper.Date(now, shift).AddDays(1).Value.ToDateTime(TimeOnly.MinValue) + shift.Offset)
            });
        }
    }
}
