using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Store;
using Oblatix.ManicTime.Shared.StartupServices;

namespace Oblatix.ManicTime.Shared.Screenshots
{
    /// <summary>Sets up the screenshot storage of the provider named by DefaultProviderName.</summary>
    public class ScreenshotStorageConfigurationService : IStartupService
    {
        /// <summary>The one provider there is: the <see cref="ScreenshotStore"/> folder on the local disk.</summary>
        private const string LocalDiskProviderName = "LocalDisk";

        private readonly ScreenshotStore _store;

        public ScreenshotStorageConfigurationService(ScreenshotStore store)
        {
            _store = store;
        }

        /// <summary>
        /// Static, so it must be set before start; left null, StartAsync reports it as unknown and
        /// fails.
        /// </summary>
        public static string DefaultProviderName { get; set; }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            // An ordinal, case-sensitive match, so "localdisk" is refused.
            if (DefaultProviderName != LocalDiskProviderName)
            {
                ApplicationLog.WriteError($"Unknown screenshot storage provider '{DefaultProviderName}'.");
                // Only a Failure result comes back and nothing is thrown, so the caller decides
                // whether start-up goes on.
                return Task.FromResult(StartupServiceStartResult.Failure);
            }
            ApplicationLog.WriteInfo($"Screenshot storage: {DefaultProviderName}, {_store.GetRootDirectory()}");
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        /// <summary>
        /// Nothing to release on stop.
        /// </summary>
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
