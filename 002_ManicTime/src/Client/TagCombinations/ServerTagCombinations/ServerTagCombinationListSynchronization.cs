using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Synchronization.ServerClient;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.TagCombinations.ServerTagCombinations
{
    public enum ServerTagCombinationListSynchronizationStatusChangeType
    {
        Started,
        Completed,
        Failed
    }

    /// <summary>Published on the event hub while the server's tag combination lists are fetched.</summary>
    public class ServerTagCombinationListSynchronizationStatusChanged
    {
        public ServerTagCombinationListSynchronizationStatusChanged(ServerTagCombinationListSynchronizationStatusChangeType changeType, Exception exception = null)
        {
            ChangeType = changeType;
            Exception = exception;
        }

        public ServerTagCombinationListSynchronizationStatusChangeType ChangeType { get; }

        public Exception Exception { get; }
    }

    /// <summary>Schedules fetching the configured server's tag combination lists into the cache.</summary>
    public class ServerTagCombinationListSynchronizationScheduler
    {
        private readonly GlobalAppSettings _appSettings;
        private readonly ServerApiClient _serverApiClient;
        private readonly TagCombinationListCache _cache;
        private readonly IObserver<ServerTagCombinationListSynchronizationStatusChanged> _statusChanged;

        public ServerTagCombinationListSynchronizationScheduler(GlobalAppSettings appSettings, ServerApiClient serverApiClient, TagCombinationListCache cache,
            IObserver<ServerTagCombinationListSynchronizationStatusChanged> statusChanged)
        {
            _appSettings = appSettings;
            _serverApiClient = serverApiClient;
            _cache = cache;
            _statusChanged = statusChanged;
        }

        /// <summary>
        /// Each call starts its own one-shot timer whose subscription is not kept, so a scheduled
        /// run can't be cancelled. SynchronizeAsync catches every exception from fetching and
        /// caching itself.
        /// </summary>
        public void Schedule(TimeSpan delay) => Observable.Timer(delay).Subscribe(_ => SynchronizeAsync().Forget());

        private async Task SynchronizeAsync()
        {
            var server = _appSettings.GetSnapshot().GetServer();
            // With no server configured no status is published and the cache keeps what it holds.
            if (server == null)
                return;
            // Started always comes first; the try below then publishes Completed or Failed.
            _statusChanged.OnNext(new ServerTagCombinationListSynchronizationStatusChanged(ServerTagCombinationListSynchronizationStatusChangeType.Started));
            try
            {
                // Update replaces the in-memory lists before writing the file, so a failed write
                // is published as Failed although the new lists are already in use.
                _cache.Update(await _serverApiClient.GetTagCombinationListsAsync(server, CancellationToken.None).ConfigureAwait(false));
                _statusChanged.OnNext(new ServerTagCombinationListSynchronizationStatusChanged(ServerTagCombinationListSynchronizationStatusChangeType.Completed));
            }
            catch (Exception e)
            {
                // Only the message goes to the log; subscribers get the whole exception with the
                // Failed change.
                ApplicationLog.WriteError($"Fetching the tag combination lists failed: {e.Message}");
                _statusChanged.OnNext(new ServerTagCombinationListSynchronizationStatusChanged(ServerTagCombinationListSynchronizationStatusChangeType.Failed, e));
            }
        }
    }

    /// <summary>Fetches the tag combination lists at the start, then every ten minutes.</summary>
    public class ServerTagCombinationListSynchronizationSchedulerStartupService : IStartupService
    {
        private readonly ServerTagCombinationListSynchronizationScheduler _scheduler;
        private IDisposable _subscription;

        public ServerTagCombinationListSynchronizationSchedulerStartupService(ServerTagCombinationListSynchronizationScheduler scheduler)
        {
            _scheduler = scheduler;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            // The first fetch starts at once (zero due time), then one every ten minutes; each
            // tick schedules with no further delay.
            _subscription = Observable.Timer(TimeSpan.Zero, TimeSpan.FromMinutes(10)).Subscribe(_ => _scheduler.Schedule(TimeSpan.Zero));
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Null when stopped before starting. Disposing stops further ticks; a fetch already
            // running still finishes.
            _subscription?.Dispose();
            return Task.CompletedTask;
        }
    }
}
