using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Store;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Oblatix.ManicTime.Shared.Screenshots.Storage
{
    /// <summary>
    /// With screenshots off, no local screenshots are kept: a folder left from before screenshots were turned off
    /// (by a deployment file or the server, while the app was not running) is deleted at start.
    /// </summary>
    public class ScreenshotStorageStartupService : IStartupService
    {
        private readonly GlobalAppSettings _appSettings;
        private readonly ScreenshotStore _store;

        public ScreenshotStorageStartupService(GlobalAppSettings appSettings, ScreenshotStore store)
        {
            _appSettings = appSettings;
            _store = store;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var root = _store.GetRootDirectory();
            if (!_appSettings.GetSnapshot().Get<bool>("screenshots.enabled") && Directory.Exists(root))
                Directory.Delete(root, true);
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
