using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Oblatix.ManicTime.Shared.ObservableClocks;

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
    /// Holds the off-the-record state: off the record by hand until set back, or until a time; each subscriber first
    /// gets the current value, then each change. Tracking starts on the record, with manual off the record enabled.
    /// </summary>
    public class OffTheRecordStateUpdater
    {
        private readonly object _sync = new();
        private readonly BehaviorSubject<ScheduledOffTheRecordStateChanged> _state = new(new ScheduledOffTheRecordStateChanged(false));
        private readonly BehaviorSubject<ManualOffTheRecordEnabledChanged> _manualOffTheRecordEnabled = new(new ManualOffTheRecordEnabledChanged(true));
        private readonly Timer _timer;
        private bool _manual;
        private DateTimeOffset? _until;

        public OffTheRecordStateUpdater()
        {
            _timer = new Timer(_ =>
            {
                ArmTimer();
                Update();
            });
        }

        public bool IsOffTheRecord
        {
            get
            {
                lock (_sync)
                    return _manual || _until > ObservableClock.Now;
            }
        }

        public IObservable<ScheduledOffTheRecordStateChanged> Observe() => _state.AsObservable();

        public BehaviorSubject<ManualOffTheRecordEnabledChanged> ObserveManualOffTheRecordEnabled() => _manualOffTheRecordEnabled;

        /// <summary>Off the record until set back; going back on the record also ends a time-limited one.</summary>
        public void SetManual(bool offTheRecord)
        {
            lock (_sync)
            {
                _manual = offTheRecord;
                if (!offTheRecord)
                    _until = null;
            }
            Update();
        }

        /// <summary>Off the record until the time, then back on the record.</summary>
        public void SetUntil(DateTimeOffset until)
        {
            lock (_sync)
            {
                _manual = false;
                _until = until;
            }
            ArmTimer();
            Update();
        }

        /// <summary>Arms the timer for what is left of a time-limited period, so a timer that fires before its end is armed again.</summary>
        private void ArmTimer()
        {
            TimeSpan? left;
            lock (_sync)
                left = _until - ObservableClock.Now;
            if (left > TimeSpan.Zero)
                _timer.Change(left.Value, Timeout.InfiniteTimeSpan);
        }

        private void Update()
        {
            lock (_sync)
            {
                var isOffTheRecord = IsOffTheRecord;
                if (isOffTheRecord != _state.Value.IsOffTheRecord)
                    _state.OnNext(new ScheduledOffTheRecordStateChanged(isOffTheRecord));
            }
        }
    }
}
