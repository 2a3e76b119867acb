using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ManicTime.Client.Away.SuspendAwayNotification;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.ObservableClocks;

namespace ManicTime.Client.Tracker.AwayEndedPublishing
{
    /// <summary>An away period that has just ended.</summary>
    public class AwayEnded
    {
        public AwayEnded(DateTimeOffset startTime, DateTimeOffset endTime)
        {
            StartTime = startTime;
            EndTime = endTime;
        }

        public DateTimeOffset StartTime { get; }

        public DateTimeOffset EndTime { get; }
    }

    /// <summary>
    /// Publishes the end of each away period that the tracker reports, between Start and Stop, unless away
    /// notifications are suspended for the current working day.
    /// </summary>
    public class AwayEndedPublisher
    {
        private readonly Subject<AwayEnded> _awayEnded = new();
        private readonly GlobalAppSettings _appSettings;
        private volatile bool _started;

        public AwayEndedPublisher(GlobalAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        public IObservable<AwayEnded> ObserveAwayEnded() => _awayEnded.AsObservable();

        public void Start() => _started = true;

        public void Stop() => _started = false;

        /// <summary>The user is back after being away from <paramref name="startTime"/> to <paramref name="endTime"/>.</summary>
        public void Publish(DateTimeOffset startTime, DateTimeOffset endTime)
        {
            var snapshot = _appSettings.GetSnapshot();
            if (_started && !snapshot.ShouldSuspendAwayNotificationForDate(SharedDateTimeHelper.Date(ObservableClock.Now, snapshot.GetDayStartShift())))
                _awayEnded.OnNext(new AwayEnded(startTime, endTime));
        }
    }
}
