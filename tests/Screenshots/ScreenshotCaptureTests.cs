using ManicTime.Client;
using System.Reactive.Subjects;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.ScheduledTracking;
using ManicTime.Client.Tracker.Screenshots.Capture;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Screenshots.Storage;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Store;
using Oblatix.ManicTime.Shared.UserSettings.Dto.Common;

namespace Tests.Screenshots
{
    public class ScreenshotCaptureTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own data folder, deleted in Dispose.
        /// </summary>
        private readonly string _dataDir = Directory.CreateTempSubdirectory("screenshots").FullName;
        private readonly GlobalAppSettings _settings = new GlobalAppSettings();

        public ScreenshotCaptureTests()
        {
            _settings.SetClientDefaults();
            // A 50 ms interval fits several captures into the delays below.
            _settings.Defaults = _settings.Defaults.Update("paths.dataDir", _dataDir)
                .Update("tracking.screenshots.settings.interval", TimeSpan.FromMilliseconds(50));
        }

        public void Dispose() => Directory.Delete(_dataDir, true);

        private sealed class RecordingCapture : IScreenshotCapture
        {
            public List<string> Files { get; } = new List<string>();

            /// <summary>
            /// Records the path only and writes no file. It is locked because captures arrive on
            /// other threads while the test reads the list.
            /// </summary>
            public void Capture(ScreenCaptureMode captureMode, int quality, string filePath)
            {
                lock (Files)
                    Files.Add(filePath);
            }
        }

        /// <summary>
        /// Committed through the updater so the running services see the change.
        /// </summary>
        private async Task SetEnabledAsync(bool enabled)
        {
            using var updater = await _settings.GetUpdaterAsync();
            updater.Update("screenshots.enabled", enabled);
            await updater.CommitAsync();
        }

        [Fact]
        public async Task CapturesIntoTheStoreAtTheIntervalOnlyWhileScreenshotsAreEnabled()
        {
            var capture = new RecordingCapture();
            var store = new ScreenshotStore(_settings);
            var service = new ScreenshotCaptureStartupService(_settings, store, new OffTheRecordStateUpdater(), new Subject<ActiveProcess>(), capture);
            await service.StartAsync(CancellationToken.None);

            // Six intervals pass before screenshots.enabled is set, and none may give a capture.
            await Task.Delay(300);
            Assert.Empty(capture.Files);

            await SetEnabledAsync(true);
            await Task.Delay(500);
            lock (capture.Files)
            {
                // 500 ms could fit ten captures. At least two leaves room for timing, and all go
                // straight into the store's root folder.
                Assert.True(capture.Files.Count >= 2);
                Assert.All(capture.Files, f => Assert.Equal(store.GetRootDirectory(), Path.GetDirectoryName(f)));
            }

            await service.StopAsync(CancellationToken.None);
            // After StopAsync the count must stay fixed for four more intervals.
            var count = capture.Files.Count;
            await Task.Delay(200);
            Assert.Equal(count, capture.Files.Count);
        }

        [Fact]
        public async Task AnApplicationChangeGivesAScreenshotAfterTheDelayUnlessTheFrontProcessIsBlacklisted()
        {
            // A one-hour interval, so any capture here comes from a change of front process.
            _settings.Defaults = _settings.Defaults.Update("tracking.screenshots.settings.interval", TimeSpan.FromHours(1))
                .Update("tracking.screenshots.delayCaptureAfterFocus", 200).Update("tracking.screenshots.settings.processBlacklist", new[] { "Secret" });
            await SetEnabledAsync(true);
            var capture = new RecordingCapture();
            var front = new Subject<ActiveProcess>();
            var service = new ScreenshotCaptureStartupService(_settings, new ScreenshotStore(_settings), new OffTheRecordStateUpdater(), front, capture);
            await service.StartAsync(CancellationToken.None);

            front.OnNext(new ActiveProcess(1, "Editor"));
            // Two changes inside the 200 ms delay must give one capture, not two.
            front.OnNext(new ActiveProcess(2, "Browser"));
            // 100 ms is still within the delay, so no capture yet.
            await Task.Delay(100);
            Assert.Empty(capture.Files);
            await Task.Delay(400);
            Assert.Single(capture.Files);

            // The blacklisted process is in front when the delay ends, so no capture follows.
            front.OnNext(new ActiveProcess(3, "Secret"));
            await Task.Delay(500);
            Assert.Single(capture.Files);
            await service.StopAsync(CancellationToken.None);
        }

        [Fact]
        public async Task AFolderLeftWhileScreenshotsAreOffIsDeletedAtStartAndKeptWhileOn()
        {
            var store = new ScreenshotStore(_settings);
            var service = new ScreenshotStorageStartupService(_settings, store);
            await SetEnabledAsync(true);
            // An empty file makes the root folder exist. With screenshots on, StartAsync keeps it.
            File.WriteAllText(store.GetNewScreenshotPath(DateTimeOffset.Now), "");
            await service.StartAsync(CancellationToken.None);
            Assert.True(Directory.Exists(store.GetRootDirectory()));

            await SetEnabledAsync(false);
            // The same service started again after turning screenshots off deletes the folder.
            await service.StartAsync(CancellationToken.None);
            Assert.False(Directory.Exists(store.GetRootDirectory()));
        }
    }
}
