/*
 * Runs an on-demand server synchronization and returns once it has finished or the waits have run
 * out. It first flushes tracked data, then schedules the main sync for the configured server at
 * once and the tag-combination list sync one second later. It then pauses one second and waits up
 * to five seconds for the sync to report completion. Every await uses ConfigureAwait(false), so
 * the rest of the method need not run on the calling thread.
 */
using System;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.RemoteLogin.OidcLogin;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Synchronization.ServerClient;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Extensions.Logging;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Servers;
using ManicTime.Client.TagCombinations.ServerTagCombinations;
using ManicTime.Client.Tracker.LocalStoreWriting;

namespace ManicTime.Mac
{
    public class ServerSyncService
    {
        ServerSynchronizationService _serverSynchronizationService;
        GlobalAppSettings _globalAppSettings;
        ServerTagCombinationListSynchronizationScheduler _serverTagCombinationListSynchronizationScheduler;
		ILocalStoreWriter _localStoreWriter;
		readonly TrackerFlushScheduler _trackerFlushScheduler;
        readonly ServerSynchronizationScheduler _serverSynchronizationScheduler;

        public ServerSyncService(
            ServerSynchronizationService serverSynchronizationService,
            GlobalAppSettings globalAppSettings,
            ServerTagCombinationListSynchronizationScheduler serverTagCombinationListSynchronizationScheduler,
            ILocalStoreWriter localStoreWriter,
        TrackerFlushScheduler trackerFlushScheduler,
            ServerSynchronizationScheduler serverSynchronizationScheduler)
        {
            _serverSynchronizationService = serverSynchronizationService;
            _globalAppSettings = globalAppSettings;
            _serverTagCombinationListSynchronizationScheduler = serverTagCombinationListSynchronizationScheduler;
			_localStoreWriter = localStoreWriter;
            _trackerFlushScheduler = trackerFlushScheduler;
            _serverSynchronizationScheduler = serverSynchronizationScheduler;
        }

        public async Task SyncNowAsync(CancellationToken cancellationToken = default)
		{
            // The snapshot is read before the flush, so the server used is the one configured when
            // the call began.
            var settingsSnapshot = _globalAppSettings.GetSnapshot();

			await _trackerFlushScheduler.FlushNowAsync(
				TimeSpan.FromSeconds(5),
				true,
				cancellationToken).ConfigureAwait(false);

			var server = settingsSnapshot.GetServer();
            _serverSynchronizationScheduler.Schedule(server.Id, TimeSpan.Zero, false, true);
            _serverTagCombinationListSynchronizationScheduler.Schedule(TimeSpan.FromSeconds(1));
			// The one-second pause matches the tag-combination delay, so both syncs have been
			// scheduled to begin by the time the wait below starts.
			await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken).ConfigureAwait(false);
			await _serverSynchronizationService.WaitForSynchronizationToCompleteAsync(TimeSpan.FromSeconds(5), cancellationToken).ConfigureAwait(false);
		}
    }
}
