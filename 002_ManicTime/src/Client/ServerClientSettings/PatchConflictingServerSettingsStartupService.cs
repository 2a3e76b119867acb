using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.ServerClientSettings
{
    /// <summary>
    /// Drops the user's values of settings that the server (or another read-only source) now sets, so that they
    /// do not come back in force when the server stops setting them.
    /// </summary>
    public class PatchConflictingServerSettingsStartupService : IStartupService
    {
        private readonly GlobalAppSettings _appSettings;

        public PatchConflictingServerSettingsStartupService(GlobalAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var snapshot = _appSettings.GetSnapshot();
            var userFile = Path.Combine(snapshot.DataDir(), GlobalAppSettings.UserSettingsFileName);
            // With no user file there are no user values to drop.
            if (!File.Exists(userFile))
                return StartupServiceStartResult.Success;

            // A malformed file makes JObject.Parse throw out of StartAsync. Leaves are dotted
            // paths of non-object values: {"tracking":{"awayWhenInactiveFor":5}} gives
            // "tracking.awayWhenInactiveFor". Properties inside arrays are skipped, as are names
            // whose Json.NET path uses brackets.
            var conflicting = LeafPaths(JObject.Parse(File.ReadAllText(userFile))).Where(path => !snapshot.CanUpdate(path)).ToList();
            // The updater is only taken and committed when there is something to delete.
            if (conflicting.Count > 0)
            {
                using var updater = await _appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false);
                conflicting.ForEach(updater.Delete);
                await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
            }
            return StartupServiceStartResult.Success;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;

        private static IEnumerable<string> LeafPaths(JObject settings)
            => settings.Descendants().OfType<JProperty>().Where(p => p.Value is not JObject && !p.Path.Contains('['))
                .Select(p => string.Join(".", p.AncestorsAndSelf().OfType<JProperty>().Reverse().Select(a => a.Name)));
    }
}
