using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace ManicTime.Client.Tracker.ScheduledTracking
{
    public class ScheduledOffTheRecordStateChanged
    {
        public ScheduledOffTheRecordStateChanged(bool isOffTheRecord)
        {
            IsOffTheRecord = isOffTheRecord;
        }

        public bool IsOffTheRecord { get; }
    }

    /// <summary>Whether the user may go off the record by hand.</summary>
    public class ManualOffTheRecordEnabledChanged
    {
        public ManualOffTheRecordEnabledChanged(bool enabled)
        {
            Enabled = enabled;
        }

        public bool Enabled { get; }
    }

    /// <summary>
    /// Holds the off-the-record state; each subscriber first gets the current value. Tracking starts on
    /// the record, with manual off the record enabled.
    /// </summary>
    public class OffTheRecordStateUpdater
    {
        private readonly BehaviorSubject<ScheduledOffTheRecordStateChanged> _state = new(new ScheduledOffTheRecordStateChanged(false));
        private readonly BehaviorSubject<ManualOffTheRecordEnabledChanged> _manualOffTheRecordEnabled = new(new ManualOffTheRecordEnabledChanged(true));

        public IObservable<ScheduledOffTheRecordStateChanged> Observe() => _state.AsObservable();

        public BehaviorSubject<ManualOffTheRecordEnabledChanged> ObserveManualOffTheRecordEnabled() => _manualOffTheRecordEnabled;
    }
}
