using ManicTime.Client.Licensing;
using ManicTime.Client.Away.SuspendAwayNotification;
using ManicTime.Client.Tracker.AwayEndedPublishing;
using ManicTime.Client.Tracker.EventTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.LocalStoreWriting;
using ManicTime.Client.Tracker.ScheduledTracking;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;
using Tests.LocalStore;

namespace Tests.Tracking
{
    public class AwayPublishingTests
    {
        [Fact]
        public async Task IdleForTheSetMinutesIsAwayFromTheLastInputAndItsEndIsPublishedOnceBackUnlessSuspended()
        {
            var store = new TempStore();
            var publisher = new AwayEndedPublisher(store.Settings);
            var tracker = new ActivityTracker(new LocalStoreWriter(store.Store), new ServiceRegistry(), new OffTheRecordStateUpdater(), publisher, store.Settings, new System.Reactive.Subjects.Subject<DocumentInfo>(), new Licensed());
            var published = new List<(DateTimeOffset, DateTimeOffset)>();
            publisher.ObserveAwayEnded().Subscribe(e => published.Add((e.StartTime, e.EndTime)));
            publisher.Start();
            var start = new DateTimeOffset(DateTime.Today);
            var editor = new ActiveProcess(7, "Editor");

            // The second argument is the idle time at that moment. Idle of 4.9 minutes is not
            // away, but 5 minutes is. Away then starts at the last input: minute 6 − 5 = minute 1.
            tracker.Track(editor, TimeSpan.Zero, start);
            tracker.Track(editor, TimeSpan.FromMinutes(4.9), start.AddMinutes(5));
            tracker.Track(editor, TimeSpan.FromMinutes(5), start.AddMinutes(6));
            tracker.Track(editor, TimeSpan.FromMinutes(7), start.AddMinutes(8));
            // Nothing is published while the user is still idle at minute 8.
            Assert.Empty(published);
            // Input 1 second ago ends the away at 9m − 1s, so the period is 1m to 8m59s. The
            // Editor activity restarts at minute 9.
            tracker.Track(editor, TimeSpan.FromSeconds(1), start.AddMinutes(9));

            Assert.Equal([(start.AddMinutes(1), start.AddMinutes(9).AddSeconds(-1))], published);
            Assert.Equal([(start, start.AddMinutes(1)), (start.AddMinutes(9), start.AddMinutes(9))],
                store.Activities(ChangeLogSchemas.Application).Select(a => (a.Activity.StartTime, a.Activity.EndTime)));

            // While notifications are suspended until tomorrow, a later 5-minute idle and return
            // publish nothing more.
            await new SuspendAwayNotificationService(store.Settings).SuspendAwayNotificationAsync(SuspendAwayNotificationUntil.Tomorrow, default);
            tracker.Track(editor, TimeSpan.FromMinutes(5), start.AddMinutes(20));
            tracker.Track(editor, TimeSpan.Zero, start.AddMinutes(21));
            Assert.Single(published);
        }

        /// <summary>A valid licence: the tracker records only while there is one.</summary>
        private class Licensed : IObservableLicenseStatus
        {
            public LicenseStatus LicenseStatus => LicenseStatus.Ok;

            /// <summary>
            /// This throws, so the test passes only while the tracker reads LicenseStatus rather
            /// than subscribing.
            /// </summary>
            public IObservable<LicenseStatus> Observe() => throw new NotSupportedException();
        }
    }
}
