using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Synchronization
{
    /// <summary>
    /// Rewrites the user's server setting ("server") in the shape this version writes when an older version left
    /// it in another one (fields missing or no longer used).
    /// </summary>
    public class SettingsServerMigratorStartupService : IStartupService
    {
        /// <summary>
        /// The user's own "server" value is rewritten only when it exists and no read-only source
        /// sets the key, so a value a deployment file or server provides is never copied into the
        /// user file.
        /// </summary>
        private const string ServerKey = "server";
        private readonly GlobalAppSettings _appSettings;

        public SettingsServerMigratorStartupService(GlobalAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var snapshot = _appSettings.GetSnapshot();
            if (snapshot.Get(ServerKey) is JToken stored && snapshot.CanUpdate(ServerKey))
            {
                var server = snapshot.GetServer();
                // Both sides are compared as compact JSON; when they already match nothing is
                // written and no updater lock is taken.
                if (stored.ToString(Formatting.None) != JToken.FromObject(server).ToString(Formatting.None))
                {
                    using var updater = await _appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
                    updater.SetServer(server);
                    await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
                }
            }
            return StartupServiceStartResult.Success;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
