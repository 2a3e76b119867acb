using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Settings;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.ScheduledTracking;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Store;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Tracker.Screenshots.Capture
{
    /// <summary>
    /// Takes a screenshot into the screenshot store at the settings' interval while screenshots are enabled and
    /// tracking is not off the record, and, unless DoNotObserveApplicationChange, "tracking.screenshots.delayCaptureAfterFocus"
    /// milliseconds after the front application changes. No screenshot is taken while the front process is on the
    /// blacklist, or, when the whitelist is not empty, not on it. The settings are read again for each screenshot.
    /// Without a platform capture (the fake Mac plug-ins register none) no screenshot is taken.
    /// </summary>
    public class ScreenshotCaptureStartupService : IStartupService
    {
        private readonly GlobalAppSettings _appSettings;
        private readonly ScreenshotStore _store;
        private readonly IScreenshotCapture _capture;
        private readonly OffTheRecordStateUpdater _offTheRecordStateUpdater;
        private readonly IObservable<ActiveProcess> _frontProcess;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private readonly object _captureLock = new object();
        private IDisposable _offTheRecordSubscription;
        private IDisposable _frontProcessSubscription;
        private volatile bool _offTheRecord;
        private volatile ActiveProcess _front;
        private Task _capturing = Task.CompletedTask;

        public ScreenshotCaptureStartupService(GlobalAppSettings appSettings, ScreenshotStore store,
            OffTheRecordStateUpdater offTheRecordStateUpdater, IObservable<ActiveProcess> frontProcess, IScreenshotCapture capture = null)
        {
            _appSettings = appSettings;
            _store = store;
            _capture = capture;
            _offTheRecordStateUpdater = offTheRecordStateUpdater;
            _frontProcess = frontProcess;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            _offTheRecordSubscription = _offTheRecordStateUpdater.Observe().Subscribe(state => _offTheRecord = state.IsOffTheRecord);
            // A change of the front application arms a capture after the delay; a change before it is due arms it anew.
            _frontProcessSubscription = _frontProcess
                .Do(process => _front = process)
                .DistinctUntilChanged(process => (process.Id, process.Name))
                .Skip(1)
                .Where(_ => !_appSettings.GetSnapshot().GetTrackingScreenshotsSettings().DoNotObserveApplicationChange)
                .Select(_ => Observable.Timer(TimeSpan.FromMilliseconds(_appSettings.GetSnapshot().Get<int>("tracking.screenshots.delayCaptureAfterFocus"))))
                .Switch()
                .Subscribe(_ => Capture());
            _capturing = CaptureAtIntervalAsync(_stop.Token);
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            _stop.Cancel();
            _offTheRecordSubscription?.Dispose();
            _frontProcessSubscription?.Dispose();
            try
            {
                await _capturing.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async Task CaptureAtIntervalAsync(CancellationToken cancellationToken)
        {
            while (true)
            {
                await Task.Delay(_appSettings.GetSnapshot().GetTrackingScreenshotsSettings().Interval, cancellationToken).ConfigureAwait(false);
                Capture();
            }
        }

        private void Capture()
        {
            var snapshot = _appSettings.GetSnapshot();
            if (!snapshot.Get<bool>("screenshots.enabled") || _offTheRecord || _capture == null)
                return;
            var settings = snapshot.GetTrackingScreenshotsSettings();
            var front = _front?.Name;
            if (settings.ProcessBlacklist.Contains(front, StringComparer.OrdinalIgnoreCase)
                || settings.ProcessWhitelist.Length > 0 && !settings.ProcessWhitelist.Contains(front, StringComparer.OrdinalIgnoreCase))
                return;
            try
            {
                lock (_captureLock)
                    _capture.Capture(settings.CaptureMode, settings.Quality, _store.GetNewScreenshotPath(DateTimeOffset.Now));
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }
    }
}
