using System;

namespace ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.ManualOffTheRecord
{
    public class ManualOffTheRecordSchedule
    {
        /// <summary>Toggles the state: on the record now goes off the record, and the reverse.</summary>
        public void SetOffTheRecord(bool isCurrentOnTheRecord)
            => throw new NotImplementedException("Local store, tracking with the plug-ins, off the record, the away window, export to CSV");
    }
}
