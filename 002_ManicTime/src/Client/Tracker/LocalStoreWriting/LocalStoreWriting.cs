using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using ManicTime.Client.Tracker.EventTracking;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Tracker.LocalStoreWriting
{
    public class LocalStoreWritingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<LocalStoreWriter>().As<ILocalStoreWriter>().SingleInstance();
        }
    }

    /// <summary>An activity the tracker records; its end moves on while it is open.</summary>
    public class TrackedActivity
    {
        public TrackedActivity(string schemaName, string name, string groupName, DateTimeOffset start)
        {
            SchemaName = schemaName;
            Name = name;
            GroupName = groupName;
            Start = start;
            End = start;
        }

        /// <summary>The schema of the timeline it belongs to.</summary>
        public string SchemaName { get; }

        public string Name { get; }

        public string GroupName { get; }

        public DateTimeOffset Start { get; }

        public DateTimeOffset End { get; set; }

        /// <summary>Set once the activity is in the store.</summary>
        public long? Id { get; set; }
    }

    /// <summary>Writes what the tracker records into the local store.</summary>
    public interface ILocalStoreWriter
    {
        /// <summary>Adds the activity to the timeline of its schema the first time, afterwards moves its end.</summary>
        void Write(TrackedActivity activity);
    }

    public class LocalStoreWriter : ILocalStoreWriter
    {
        private readonly LocalStore _localStore;

        public LocalStoreWriter(LocalStore localStore)
        {
            _localStore = localStore;
        }

        public void Write(TrackedActivity activity)
        {
            using var connection = _localStore.Open();
            if (activity.Id != null)
            {
                LocalStore.Execute(connection, "UPDATE Activity SET EndTime = $p1 WHERE ActivityId = $p0", activity.Id, LocalStore.ToStoreTime(activity.End));
                return;
            }

            var timelineId = LocalStore.Scalar(connection, "SELECT MIN(TimelineId) FROM Timeline WHERE SchemaName = $p0", activity.SchemaName);
            if (timelineId != null)
                activity.Id = LocalStore.AddActivity(connection, timelineId.Value, activity.Name, activity.Start, activity.End,
                    LocalStore.GetOrAddGroup(connection, timelineId.Value, activity.GroupName), null, null);
        }
    }

    /// <summary>Moves what the tracker has recorded into the local store, regularly and on demand.</summary>
    public class TrackerFlushScheduler : IStartupService
    {
        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(10);

        private readonly ActivityTracker _activityTracker;
        private Timer _timer;

        public TrackerFlushScheduler(ActivityTracker activityTracker)
        {
            _activityTracker = activityTracker;
        }

        /// <summary>Flushes now, the activity still running included when asked, waiting at most the timeout.</summary>
        public Task FlushNowAsync(TimeSpan timeout, bool includeCurrentActivity, CancellationToken cancellationToken)
            => includeCurrentActivity
                ? Task.WhenAny(Task.Run(_activityTracker.Flush, cancellationToken), Task.Delay(timeout, cancellationToken))
                : Task.CompletedTask;

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            _timer = new Timer(_ => _activityTracker.Flush(), null, Interval, Interval);
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _timer?.Dispose();
            return Task.CompletedTask;
        }
    }
}
