using System;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Synchronization.ServerClient
{
    /// <summary>Schedules the synchronization of a server's timelines; from the start, the configured server's every ten minutes.</summary>
    public class ServerSynchronizationScheduler : IStartupService
    {
        private static readonly TimeSpan Interval = TimeSpan.FromMinutes(10);

        private readonly GlobalAppSettings _appSettings;
        private readonly ServerSynchronizationService _serverSynchronizationService;
        private readonly CancellationTokenSource _stopping = new CancellationTokenSource();
        private IDisposable _periodic;

        public ServerSynchronizationScheduler(GlobalAppSettings appSettings, ServerSynchronizationService serverSynchronizationService)
        {
            _appSettings = appSettings;
            _serverSynchronizationService = serverSynchronizationService;
        }

        /// <summary>
        /// A round for the server once the delay is over (periodic: then every ten minutes, instead of the earlier
        /// periodic schedule), if it is still the configured server. A round the user asked for starts after the running one.
        /// </summary>
        public void Schedule(Guid serverId, TimeSpan delay, bool periodic, bool userInitiated)
        {
            var timer = periodic ? Observable.Timer(delay, Interval) : Observable.Timer(delay);
            var subscription = timer.Subscribe(_ => SynchronizeAsync(serverId, userInitiated).Forget());
            if (periodic)
                Interlocked.Exchange(ref _periodic, subscription)?.Dispose();
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var server = _appSettings.GetSnapshot().GetServer();
            if (server != null)
                Schedule(server.Id, TimeSpan.Zero, true, false);
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _periodic?.Dispose();
            _stopping.Cancel();
            return Task.CompletedTask;
        }

        private async Task SynchronizeAsync(Guid serverId, bool userInitiated)
        {
            if (userInitiated)
                await _serverSynchronizationService.WaitForSynchronizationToCompleteAsync(Timeout.InfiniteTimeSpan, _stopping.Token).ConfigureAwait(false);
            var server = _appSettings.GetSnapshot().GetServer();
            if (server?.Id == serverId)
                await _serverSynchronizationService.SynchronizeAsync(server, _stopping.Token).ConfigureAwait(false);
        }
    }
}
