using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Oblatix.ManicTime.Shared.TimeZoneClearCache
{
    /// <summary>
    /// .NET keeps the local time zone it read first; clearing that cache once a minute lets a change of the
    /// system's time zone (travelling with the computer) show in the times the app records.
    /// </summary>
    public class TimeZoneClearCacheStartupService : IStartupService
    {
        private static readonly TimeSpan Interval = TimeSpan.FromMinutes(1);
        private Timer _timer;

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            _timer = new Timer(_ => TimeZoneInfo.ClearCachedData(), null, Interval, Interval);
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _timer?.Dispose();
            return Task.CompletedTask;
        }
    }
}
