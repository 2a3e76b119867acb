using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Oblatix.ManicTime.Shared.Logging;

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

    /// <summary>Publishes the end of each away period, between Start and Stop.</summary>
    public class AwayEndedPublisher
    {
        private readonly Subject<AwayEnded> _awayEnded = new();

        public IObservable<AwayEnded> ObserveAwayEnded() => _awayEnded.AsObservable();

        public void Start() => ApplicationLog.WriteInfo($"{nameof(AwayEndedPublisher)}: not implemented yet");

        public void Stop()
        {
        }
    }
}
