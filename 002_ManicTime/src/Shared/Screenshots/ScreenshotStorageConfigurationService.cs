using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Oblatix.ManicTime.Shared.Screenshots
{
    /// <summary>Sets up the screenshot storage of the provider named by DefaultProviderName.</summary>
    public class ScreenshotStorageConfigurationService : IStartupService
    {
        public static string DefaultProviderName { get; set; }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            ApplicationLog.WriteInfo($"{nameof(ScreenshotStorageConfigurationService)}: not implemented yet");
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
