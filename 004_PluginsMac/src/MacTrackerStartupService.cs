using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using ManicTime.Client.Tracker.EventTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;
using Plugins.Mac.MacTracker.PreventUserIdle;

namespace Plugins.Mac
{
    /// <summary>
    /// Starts the tracker that follows the frontmost application: every second it hands the tracker what the Mac shows,
    /// and publishes the front process (the screenshots follow its changes). With "tracking.observeApplicationPreventingSleep",
    /// the user's idle time counts only from the last moment an application held a power assertion preventing idle
    /// sleep, so idle time while one does never makes the user away.
    /// </summary>
    public class MacTrackerStartupService : IStartupService
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);
        private const int CombinedSessionState = 0;
        private const uint AnyInputEventType = uint.MaxValue;

        private readonly ActivityTracker _activityTracker;
        private readonly IObserver<ActiveProcess> _frontProcess;
        private readonly GlobalAppSettings _appSettings;
        private DateTimeOffset _idlePreventedAt = DateTimeOffset.MinValue;
        private CancellationTokenSource _stop;
        private Task _polling;

        public MacTrackerStartupService(ActivityTracker activityTracker, IObserver<ActiveProcess> frontProcess, GlobalAppSettings appSettings)
        {
            _activityTracker = activityTracker;
            _frontProcess = frontProcess;
            _appSettings = appSettings;
        }

        [DllImport("/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics")]
        private static extern double CGEventSourceSecondsSinceLastEventType(int stateId, uint eventType);

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            _stop = new CancellationTokenSource();
            _polling = Task.Run(() => PollAsync(_stop.Token));
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            _stop?.Cancel();
            try
            {
                await (_polling ?? Task.CompletedTask).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async Task PollAsync(CancellationToken cancellationToken)
        {
            using var timer = new PeriodicTimer(PollInterval);
            do
            {
                try
                {
                    var front = NSWorkspace.SharedWorkspace.FrontmostApplication;
                    var now = DateTimeOffset.Now;
                    var observePreventingSleep = _appSettings.GetSnapshot().GetObserveApplicationPreventingSleep();
                    if (observePreventingSleep && PowerAssertions.IsUserIdlePrevented())
                        _idlePreventedAt = now;
                    var idleTime = TimeSpan.FromSeconds(CGEventSourceSecondsSinceLastEventType(CombinedSessionState, AnyInputEventType));
                    if (observePreventingSleep && idleTime > now - _idlePreventedAt)
                        idleTime = now - _idlePreventedAt;
                    if (front != null)
                    {
                        var process = new ActiveProcess(front.ProcessIdentifier, front.LocalizedName);
                        _frontProcess.OnNext(process);
                        _activityTracker.Track(process, idleTime, now);
                    }
                }
                catch (Exception exception)
                {
                    ApplicationLog.WriteError(exception);
                }
            } while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(false));
        }
    }
}
