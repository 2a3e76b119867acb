namespace ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.ManualOffTheRecord
{
    public class ManualOffTheRecordSchedule
    {
        private readonly OffTheRecordStateUpdater _offTheRecordStateUpdater;

        public ManualOffTheRecordSchedule(OffTheRecordStateUpdater offTheRecordStateUpdater)
        {
            _offTheRecordStateUpdater = offTheRecordStateUpdater;
        }

        /// <summary>Toggles the state: on the record now goes off the record, and the reverse.</summary>
        public void SetOffTheRecord(bool isCurrentOnTheRecord) => _offTheRecordStateUpdater.SetManual(isCurrentOnTheRecord);
    }
}
