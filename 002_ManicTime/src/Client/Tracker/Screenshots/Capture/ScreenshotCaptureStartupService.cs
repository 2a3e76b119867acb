using System;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Settings;
using ManicTime.Client.Tracker.ScheduledTracking;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Store;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Tracker.Screenshots.Capture
{
    /// <summary>
    /// Takes a screenshot into the screenshot store at the settings' interval while screenshots are enabled and
    /// tracking is not off the record. The settings are read again for each screenshot. Without a platform
    /// capture (the fake Mac plug-ins register none) no screenshot is taken.
    /// </summary>
    public class ScreenshotCaptureStartupService : IStartupService
    {
        private readonly GlobalAppSettings _appSettings;
        private readonly ScreenshotStore _store;
        private readonly IScreenshotCapture _capture;
        private readonly OffTheRecordStateUpdater _offTheRecordStateUpdater;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        private IDisposable _offTheRecordSubscription;
        private volatile bool _offTheRecord;
        private Task _capturing = Task.CompletedTask;

        public ScreenshotCaptureStartupService(GlobalAppSettings appSettings, ScreenshotStore store,
            OffTheRecordStateUpdater offTheRecordStateUpdater, IScreenshotCapture capture = null)
        {
            _appSettings = appSettings;
            _store = store;
            _capture = capture;
            _offTheRecordStateUpdater = offTheRecordStateUpdater;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            _offTheRecordSubscription = _offTheRecordStateUpdater.Observe().Subscribe(e => _offTheRecord = e.IsOffTheRecord);
            _capturing = CaptureAtIntervalAsync(_stop.Token);
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            _stop.Cancel();
            _offTheRecordSubscription?.Dispose();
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
                var snapshot = _appSettings.GetSnapshot();
                if (!snapshot.Get<bool>("screenshots.enabled") || _offTheRecord || _capture == null)
                    continue;
                try
                {
                    var settings = snapshot.GetTrackingScreenshotsSettings();
                    _capture.Capture(settings.CaptureMode, settings.Quality, _store.GetNewScreenshotPath(DateTimeOffset.Now));
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                }
            }
        }
    }
}
