using System;
using ManicTime.Client.ScheduledTracking;

namespace ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.TimeLimitedOffTheRecord
{
    public class TimeLimitedOffTheRecordSchedule
    {
        /// <summary>Goes off the record for the duration, then back on the record.</summary>
        public void ScheduleForDuration(OffTheRecordForDurationEnum duration)
            => throw new NotImplementedException("Local store, tracking with the plug-ins, off the record, the away window, export to CSV");
    }
}
