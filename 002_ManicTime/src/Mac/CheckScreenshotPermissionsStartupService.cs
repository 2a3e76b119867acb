/*
 * When the "screenshots.enabled" setting is true at startup, queues a screenshot permission check
 * on the given synchronization context and returns Ok at once. Any exception from the check is
 * logged and swallowed, so the startup result never depends on it.
 */
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Mac.Screenshots;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Mac
{
    public class CheckScreenshotPermissionsStartupService : IStartupService
    {
        private readonly SynchronizationContext _synchronizationContext;
        private readonly GlobalAppSettings _globalAppSettings;

        public CheckScreenshotPermissionsStartupService(GlobalAppSettings globalAppSettings, SynchronizationContext synchronizationContext)
        {
            _globalAppSettings = globalAppSettings;
            _synchronizationContext = synchronizationContext;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            if (_globalAppSettings.GetSnapshot().Get<bool>("screenshots.enabled"))
            {
                // Post only queues the work, so StartAsync returns before the check runs; the
                // result of CanTakeScreenshot is discarded.
                _synchronizationContext.Post(_ =>
                {
                    try
                    {
                        CheckScreenshotsPermissions.CanTakeScreenshot();
                    }
                    catch (Exception e)
                    {
                        ApplicationLog.WriteError(e);
                    }
                }, null);
            }
            return Task.FromResult(StartupServiceStartResult.Ok);
        }

        /// <summary>
        /// Nothing is subscribed or held, so stopping has nothing to undo.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken) => Task.FromResult(true);
    }
}
