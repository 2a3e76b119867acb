using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.ServerCommunication.V3;
using ManicTime.Client.Synchronization.Screenshots;
using ManicTime.Client.Synchronization.ServerClient;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Timelines;

namespace ManicTime.Client.Synchronization
{
    public enum SynchronizationStatusChangeType
    {
        Started,
        Completed,
        Failed
    }

    /// <summary>One entity (a timeline) started, completed or failed to synchronize.</summary>
    public class SynchronizationStatusChanged
    {
        /// <summary>
        /// EntityType is the server for a round, the timeline's schema for a timeline, and the
        /// ScreenshotSynchronization for screenshots.
        /// </summary>
        public SynchronizationStatusChanged(string entityKey, object entityType, SynchronizationStatusChangeType changeType, Exception exception = null)
        {
            EntityKey = entityKey;
            EntityType = entityType;
            ChangeType = changeType;
            Exception = exception;
        }

        public string EntityKey { get; }

        public object EntityType { get; }

        public SynchronizationStatusChangeType ChangeType { get; }

        public Exception Exception { get; }
    }

    /// <summary>
    /// Synchronizes the timelines with the configured server, one round at a time. A round reports itself (no key,
    /// the server as its type), each published timeline (its schema name as the key) and the screenshots.
    /// </summary>
    public class ServerSynchronizationService
    {
        /// <summary>
        /// Entity key of screenshot events. Timelines use their schema name, and the round itself
        /// uses null.
        /// </summary>
        public const string ScreenshotsEntityKey = "Screenshots";

        /// <summary>
        /// A Subject keeps no history: observers see only events raised after they subscribe, on
        /// the round's thread.
        /// </summary>
        private readonly Subject<SynchronizationStatusChanged> _statusChanged = new Subject<SynchronizationStatusChanged>();
        private readonly object _roundLock = new object();
        private readonly ServerApiClient _serverApiClient;
        private readonly ITimelineService _timelineService;
        private readonly IActivityReportDatabase _activityReportDatabase;
        private readonly ScreenshotSynchronization _screenshotSynchronization;
        /// <summary>
        /// Starts completed, so the first call starts a round.
        /// </summary>
        private Task _round = Task.CompletedTask;

        public ServerSynchronizationService(ServerApiClient serverApiClient, ITimelineService timelineService,
            IActivityReportDatabase activityReportDatabase, ScreenshotSynchronization screenshotSynchronization)
        {
            _serverApiClient = serverApiClient;
            _timelineService = timelineService;
            _activityReportDatabase = activityReportDatabase;
            _screenshotSynchronization = screenshotSynchronization;
        }

        public IObservable<SynchronizationStatusChanged> Observe() => _statusChanged;

        /// <summary>Starts a round unless one is running; returns the running round. Failures are reported, not thrown.</summary>
        public Task SynchronizeAsync(SettingsServer server, CancellationToken cancellationToken)
        {
            // The lock makes the check and the start one step, so concurrent callers share a
            // round. While a round runs, a caller's server and token are ignored. With an already
            // cancelled token, Task.Run never runs the round and returns a cancelled task.
            lock (_roundLock)
                return _round.IsCompleted ? _round = Task.Run(() => RunAsync(null, server, () => SynchronizeRoundAsync(server, cancellationToken)), cancellationToken) : _round;
        }

        /// <summary>Waits for the running round, if any, at most the timeout.</summary>
        public async Task WaitForSynchronizationToCompleteAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            // Read under the lock and awaited outside it, so a round that starts later is not
            // waited for.
            Task round;
            lock (_roundLock)
                round = _round;
            // WhenAny does not throw, and reaching the timeout leaves the round running. A
            // cancelled delay ends the wait, and the next line throws.
            await Task.WhenAny(round, Task.Delay(timeout, cancellationToken)).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
        }

        private async Task SynchronizeRoundAsync(SettingsServer server, CancellationToken cancellationToken)
        {
            var timelines = (await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).ToArray();
            ServerInfo serverInfo = null;
            // Only timelines the server publishes and that exist locally are sent. They are
            // matched on the schema type name, and the first match wins.
            foreach (var published in server.Timelines)
            {
                var timeline = timelines.FirstOrDefault(t => t.Schema.Type.Name == published.SchemaName);
                if (timeline == null)
                    continue;
                // Each timeline reports on its own: a failure marks only that timeline Failed, and
                // the loop goes on.
                await RunAsync(published.SchemaName, timeline.Schema, async () =>
                {
                    if (published.Home == TimelineHome.Server)
                    {
                        // Fetched at most once per round, and only for server-homed timelines.
                        // After a failed fetch it stays null, and the next such timeline tries
                        // again.
                        serverInfo ??= await _serverApiClient.GetServerInfoAsync(server.Url, server.Credentials, cancellationToken).ConfigureAwait(false);
                        var minVersion = ServerFeatures.GetMinServerVersionForFeature(ServerFeatures.ServerTagTimeline);
                        // An older server fails only this timeline; the inner exception carries
                        // the server's version.
                        if (serverInfo.Version < minVersion)
                            throw new InvalidOperationException($"{published.SchemaName} is homed on the server, which needs a server of version {minVersion} or newer.",
                                new ServerVersionNotSupportedException($"The server's version is {serverInfo.Version}."));
                    }
                    var activities = await ReadActivitiesAsync(timeline.PublishKey, cancellationToken).ConfigureAwait(false);
                    await _serverApiClient.SendTimelineAsync(server, timeline.PublishKey, published.SchemaName, activities, cancellationToken).ConfigureAwait(false);
                }).ConfigureAwait(false);
            }
            // Screenshots go after the timelines, in the same round, under their own key.
            if (server.PublishScreenshots)
                await RunAsync(ScreenshotsEntityKey, _screenshotSynchronization, () => _screenshotSynchronization.SynchronizeAsync(server, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>Every activity recorded up to now that lasts (ends after it starts), its group and group list by name.</summary>
        private async Task<ServerActivity[]> ReadActivitiesAsync(string timelineKey, CancellationToken cancellationToken)
        {
            // Reads from the Unix epoch to a day after local now, so everything recorded so far. A
            // missing key gives an empty list. Activities with no length, or ending before they
            // start, are dropped.
            var activities = ((await _activityReportDatabase.GetActivitiesAsync(new[] { timelineKey }, DateTime.UnixEpoch, DateTime.Now.AddDays(1), cancellationToken).ConfigureAwait(false))
                .GetValueOrDefault(timelineKey) ?? Array.Empty<ActivityReportActivity>()).Where(a => a.EndTime > a.StartTime).ToArray();
            var entities = _activityReportDatabase.EntityReportDatabase;
            // Distinct ids fetch each group once; with none, no query is made.
            var groupListIds = activities.Where(a => a.GroupListId.HasValue).Select(a => a.GroupListId.Value).Distinct().ToArray();
            var groupIds = activities.Where(a => a.GroupId.HasValue).Select(a => a.GroupId.Value).Distinct().ToArray();
            var groupLists = groupListIds.Any()
                ? (await entities.GetGroupListsAsync(timelineKey, groupListIds, cancellationToken).ConfigureAwait(false)).ToDictionary(l => l.GroupListId, l => l.Name)
                : new Dictionary<int, string>();
            var groups = groupIds.Any()
                ? (await entities.GetGroupsAsync(timelineKey, groupIds, cancellationToken).ConfigureAwait(false)).ToDictionary(g => g.GroupId, g => g.Name)
                : new Dictionary<int, string>();
            // A group or group-list name is null when the activity has none or its id is not
            // found.
            return activities.Select(a => new ServerActivity
            {
                Id = a.ActivityId,
                Name = a.Name,
                GroupName = a.GroupId.HasValue ? groups.GetValueOrDefault(a.GroupId.Value) : null,
                GroupListName = a.GroupListId.HasValue ? groupLists.GetValueOrDefault(a.GroupListId.Value) : null,
                Start = a.StartTime,
                End = a.EndTime,
                Notes = a.Notes
            }).ToArray();
        }

        /// <summary>
        /// Started is always followed by exactly one Completed or Failed. Exceptions, cancellation
        /// included, are logged and reported, never rethrown, so a round's task does not fault from
        /// its steps.
        /// </summary>
        private async Task RunAsync(string entityKey, object entityType, Func<Task> synchronize)
        {
            _statusChanged.OnNext(new SynchronizationStatusChanged(entityKey, entityType, SynchronizationStatusChangeType.Started));
            try
            {
                await synchronize().ConfigureAwait(false);
                _statusChanged.OnNext(new SynchronizationStatusChanged(entityKey, entityType, SynchronizationStatusChangeType.Completed));
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError($"Synchronizing {entityKey ?? "with the server"} failed: {e.Message}");
                _statusChanged.OnNext(new SynchronizationStatusChanged(entityKey, entityType, SynchronizationStatusChangeType.Failed, e));
            }
        }
    }
}
