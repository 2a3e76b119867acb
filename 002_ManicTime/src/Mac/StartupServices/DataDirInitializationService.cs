/*
 * At startup, makes sure the data directory taken from the global settings snapshot exists,
 * creating it when missing; stopping does nothing.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Mac.StartupServices
{
    internal class DataDirInitializationService : IStartupService
    {
        private readonly GlobalAppSettings _appSettings;

        public DataDirInitializationService(GlobalAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            EnsureDataDirExists(_appSettings);
            return Task.FromResult(StartupServiceStartResult.Ok);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

        private void EnsureDataDirExists(GlobalAppSettings appSettings)
        {
            var dataDir = appSettings.GetSnapshot().DataDir();
            // Directory.CreateDirectory also succeeds for an existing directory and creates
            // missing parent directories, so this check only skips a call that is not needed.
            if (Directory.Exists(dataDir))
            {
                return;
            }
            Directory.CreateDirectory(dataDir);
        }
    }
}
