/*
 * Makes sure a configured server has a Tag timeline registered. If the server's timelines have no
 * entry with the Tag schema name, the server settings get four registrations: Tag kept on the
 * server, and computer usage, application and document kept on the device. The changed server is
 * then committed through a settings updater. With no server, or a Tag timeline already present,
 * nothing changes, and the result is always Ok.
 */
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;
using ManicTime.Client.Synchronization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Mac
{
    public class EnsureTagTimelineRegistrationStartupService : IStartupService
    {
        private GlobalAppSettings _globalAppSettings;

        public EnsureTagTimelineRegistrationStartupService(GlobalAppSettings globalAppSettings)
        {
            _globalAppSettings = globalAppSettings;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var appSettings = _globalAppSettings.GetSnapshot();
            // No server configured means there is nothing to register.
            if (appSettings.GetServer() != null)
            {
                var server = appSettings.GetServer();
                if (!server.Timelines.Any(timeline => timeline.SchemaName == ChangeLogSchemas.Tag.Type.Name))
                {
                    // SetTimelines returns the changed settings, which are assigned back to
                    // server; that value is what the updater commits.
                    server = server.SetTimelines(new SettingsServerTimeline(ChangeLogSchemas.Tag.Type.Name, TimelineHome.Server),
                        new SettingsServerTimeline(ChangeLogSchemas.ComputerUsage.Type.Name, TimelineHome.Device),
                        new SettingsServerTimeline(ChangeLogSchemas.Application.Type.Name, TimelineHome.Device),
                        new SettingsServerTimeline(ChangeLogSchemas.Document.Type.Name, TimelineHome.Device)
                    );

                    // The using block disposes the updater when it ends, whether or not
                    // CommitAsync succeeded.
                    using (var updater = await _globalAppSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false))
                    {
                        updater.SetServer(server);
                        await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
                    }
                }
            }
            return StartupServiceStartResult.Ok;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.FromResult(true);
    }
}
