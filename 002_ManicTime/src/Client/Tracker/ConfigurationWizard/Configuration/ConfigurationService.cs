using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.ConfigurationWizard.CloudCredentialsView;
using ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.ConfigurationWizard.FinishConfigurationView;
using ManicTime.Client.ConfigurationWizard.LocalLicenseView;
using ManicTime.Client.ConfigurationWizard.PublishSettingsView;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.Cloud.Settings;
using ManicTime.Client.ServerClientSettings;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Synchronization.ServerClient;
using ManicTime.Client.TagCombinations.ServerTagCombinations;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.SystemInformation;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;
using State = ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState.ConfigurationState;
using Step = (ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState.ConfigurationState,
    ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard.ConfigurationButtons,
    ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard.ConfigurationResponseAction);

namespace ManicTime.Client.Tracker.ConfigurationWizard.Configuration
{
    /// <summary>
    /// Configures each wizard page (what it shows, its buttons) and confirms it (what the user chose gives the
    /// next state); the licence and server settings are saved when the wizard finishes.
    /// </summary>
    public class ConfigurationService
    {
        private const string ServerKey = "server";

        private readonly GlobalAppSettings _appSettings;
        private readonly ILR _lr;
        private readonly LicenseUpdater _licenseUpdater;
        private readonly IObservableLicenseStatus _licenseStatus;
        private readonly CloudLicenseService _cloudLicenseService;
        private readonly ServerApiClient _serverApiClient;
        private readonly ITimelineService _timelineService;
        private readonly ServerClientSettingsService _serverClientSettingsService;
        private readonly ServerSynchronizationScheduler _serverSynchronizationScheduler;
        private readonly ServerTagCombinationListSynchronizationScheduler _tagCombinationListScheduler;

        public ConfigurationService(GlobalAppSettings appSettings, ILR lr, LicenseUpdater licenseUpdater, IObservableLicenseStatus licenseStatus,
            CloudLicenseService cloudLicenseService, ServerApiClient serverApiClient, ITimelineService timelineService,
            ServerClientSettingsService serverClientSettingsService, ServerSynchronizationScheduler serverSynchronizationScheduler,
            ServerTagCombinationListSynchronizationScheduler tagCombinationListScheduler)
        {
            _appSettings = appSettings;
            _lr = lr;
            _licenseUpdater = licenseUpdater;
            _licenseStatus = licenseStatus;
            _cloudLicenseService = cloudLicenseService;
            _serverApiClient = serverApiClient;
            _timelineService = timelineService;
            _serverClientSettingsService = serverClientSettingsService;
            _serverSynchronizationScheduler = serverSynchronizationScheduler;
            _tagCombinationListScheduler = tagCombinationListScheduler;
        }

        /// <summary>Choosing a source moves on by itself, so the page shows only Cancel. "Configure server" leaves out the local source.</summary>
        public Step ConfigureConfigurationSourceView(State state)
            => (state with
            {
                ConfigurationSourceViewPreferences = new ConfigurationSourceViewPreferences
                {
                    DisableLocalSourceOption = state.Mode == ConfigurationMode.ServerContactingPoint
                }
            }, ConfigurationButtons.Back, ConfigurationResponseAction.None);

        public State ConfirmConfigurationSourceView(State state, ConfigurationSource source) => state with { ConfigurationSource = source };

        /// <summary>
        /// On the server path (once a server is chosen) the page is skipped when the app's licence is valid, which is then
        /// confirmed; otherwise it tells what the server's licence is. A trial in force with <see cref="Trial.ExpiringDays"/>
        /// days or fewer left is told of.
        /// </summary>
        public Step ConfigureLocalLicenseView(State state)
        {
            var canChangeLicense = _appSettings.GetSnapshot().CanUpdate(SettingsBasedLicenseProvider.LicenseKey);
            var license = _lr.Get();
            var isLicenseValid = _licenseStatus.LicenseStatus.IsValid();
            var skip = state.Server != null && isLicenseValid;
            return (state with
            {
                LocalLicenseViewPreferences = new LocalLicenseViewPreferences
                {
                    Skip = skip,
                    PredeterminedLicense = skip ? new CreateLicense(license.LicenseType, license.Name, license.LicenseKey) : null,
                    License = license,
                    CanChangeLicense = canChangeLicense,
                    Message = !canChangeLicense ? LocalLicenseViewPreferences.LocalLicenseMessage.LicenseOnServer
                        : state.ServerLicenseMessage ?? (license?.LicenseType == LicenseType.Trial && license.TrialDaysLeft is > 0 and <= Trial.ExpiringDays
                            ? LocalLicenseViewPreferences.LocalLicenseMessage.TrialExpiring : null),
                    IsLicenseValid = isLicenseValid
                }
            }, ConfigurationButtons.Next, ConfigurationResponseAction.None);
        }

        public (State, LicenseError?) ConfirmLocalLicenseView(State state, CreateLicense license)
        {
            var error = _licenseUpdater.Check(license);
            return (error == null ? state with { License = license } : state, error);
        }

        /// <summary>
        /// Both the cloud and the server credentials pages; the cloud page moves on by itself once signed in. The
        /// server chosen before (in this wizard, else the stored one) fills the fields.
        /// </summary>
        public Step ConfigureCredentialsView(State state)
        {
            var snapshot = _appSettings.GetSnapshot();
            var canEdit = snapshot.CanUpdate(ServerKey);
            var server = state.Server ?? snapshot.GetServer();
            var credentials = server?.Credentials as PasswordServerCredentials;
            return (state with
            {
                CredentialsViewPreferences = new CredentialsViewPreferences
                {
                    Url = server?.Url ?? string.Empty,
                    Username = credentials?.UserName ?? string.Empty,
                    Password = credentials?.Password ?? string.Empty,
                    DisableEditServer = !canEdit,
                    DisableEditUser = !canEdit
                }
            }, state.ConfigurationSource == ConfigurationSource.Cloud ? ConfigurationButtons.Back : ConfigurationButtons.Next, ConfigurationResponseAction.None);
        }

        /// <summary>Asks the licence service for the signed-in user's cloud licence; a refusal is shown when the wizard finishes.</summary>
        public async Task<State> ConfirmCloudCredentialsViewAsync(State state, CloudAuthorizationData data, CancellationToken cancellationToken)
        {
            var license = new CreateLicense(LicenseType.Cloud, data.UserName, data.AccessToken);
            var status = await _cloudLicenseService.CheckLicenseAsync(_licenseUpdater.Create(license), cancellationToken).ConfigureAwait(false);
            return status.IsValid() ? state with { License = license, LicenseError = null } : state with { License = null, LicenseError = LicenseError.NotValid };
        }

        /// <summary>
        /// The server stored for the same address keeps its device id and what it publishes. Without a valid licence, the
        /// server is asked for its licence: none, or one that the licence service does not confirm, the licence page tells.
        /// </summary>
        public async Task<State> ConfirmServerCredentialsViewAsync(State state, SettingsServer server, CancellationToken cancellationToken)
        {
            var stored = _appSettings.GetSnapshot().GetServer();
            if (stored != null && string.Equals(stored.Url.TrimEnd('/'), server.Url.TrimEnd('/'), StringComparison.OrdinalIgnoreCase))
                server = new SettingsServer(stored.Id, server.Url, server.Credentials, stored.Timelines, stored.PublishScreenshots);
            if (_licenseStatus.LicenseStatus.IsValid())
                return state with { Server = server, ServerLicenseMessage = null };
            var serverLicense = new License
            {
                LicenseType = LicenseType.ProfessionalServerLicense,
                LicenseKey = (await _serverApiClient.GetServerInfoAsync(server.Url, server.Credentials, cancellationToken).ConfigureAwait(false)).LicenseKey
            };
            return state with
            {
                Server = server,
                ServerLicenseMessage = serverLicense.LicenseKey == null ? LocalLicenseViewPreferences.LocalLicenseMessage.NoServerLicense
                    : (await _cloudLicenseService.CheckLicenseAsync(serverLicense, cancellationToken).ConfigureAwait(false)).IsValid() ? null
                    : LocalLicenseViewPreferences.LocalLicenseMessage.InvalidServerLicense
            };
        }

        /// <summary>
        /// The server's other devices. When the server already has this device, the user is asked whether it goes on
        /// as that device; once they agree, the page is skipped. Skipped too when no server was chosen.
        /// </summary>
        public async Task<Step> ConfigureDeviceSelectionViewAsync(bool acknowledgeTakeoverPrompt, State state, CancellationToken cancellationToken)
        {
            var environments = state.Server == null
                ? Array.Empty<DeviceEnvironment>()
                : await _serverApiClient.GetEnvironmentsAsync(state.Server, cancellationToken).ConfigureAwait(false);
            var others = environments.Where(e => !IsThisDevice(state.Server, e.EnvironmentId)).ToArray();
            var published = others.Length < environments.Length;
            return (state with
            {
                DeviceSelectionViewPreferences = new DeviceSelectionViewPreferences
                {
                    Skip = state.Server == null || published && acknowledgeTakeoverPrompt,
                    ShowPrompt = published && !acknowledgeTakeoverPrompt ? DeviceSelectionDialogPrompt.PublishAsExistingDevice_DeviceAlreadyPublished : null,
                    ShowTagMergeWarning = others.Length > 0,
                    Environments = others
                }
            }, ConfigurationButtons.Next, ConfigurationResponseAction.None);
        }

        /// <summary>Publishing as another device takes it over, once the user agrees.</summary>
        /// <param name="environmentId">The chosen device; null for a new device.</param>
        public State ConfirmDeviceSelectionView(State state, bool acknowledgeTakeoverOnConfirmPrompt, string environmentId, DeviceSelectionViewPreferences preferences)
        {
            if (environmentId == null || state.Server == null)
                return state with { DeviceSelectionViewPreferences = preferences };
            if (!acknowledgeTakeoverOnConfirmPrompt)
                return state with { DeviceSelectionViewPreferences = preferences with { ShowTakeoverPromptOnConfirm = true } };
            var server = state.Server;
            return state with
            {
                DeviceSelectionViewPreferences = preferences,
                Server = new SettingsServer(Guid.Parse(environmentId), server.Url, server.Credentials, server.Timelines, server.PublishScreenshots)
            };
        }

        /// <summary>
        /// The local timelines (the tag timeline is homed on the server), those the server publishes already checked (all
        /// for a new one), and screenshots when they are taken. Skipped when no server was chosen.
        /// </summary>
        public async Task<Step> ConfigurePublishSettingsViewAsync(State state, CancellationToken cancellationToken)
        {
            if (state.Server == null)
                return (state with { PublishSettingsViewPreferences = new PublishSettingsViewPreferences { Skip = true, AvailableTimelines = [], PublishTimelineTypes = [] } },
                    ConfigurationButtons.Next, ConfigurationResponseAction.None);
            var snapshot = _appSettings.GetSnapshot();
            var canEdit = snapshot.CanUpdate(ServerKey);
            var available = (await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false))
                .Select(t => t.Schema.Type.Name).Distinct()
                .Select(name => new SettingsServerTimeline(name, name == ChangeLogSchemas.Tag.Type.Name ? TimelineHome.Server : TimelineHome.Device))
                .ToArray();
            return (state with
            {
                PublishSettingsViewPreferences = new PublishSettingsViewPreferences
                {
                    ShowTagMergeWarning = state.DeviceSelectionViewPreferences?.ShowTagMergeWarning == true,
                    AvailableTimelines = available,
                    PublishTimelineTypes = (state.Server.Timelines.Count > 0 ? state.Server.Timelines : available).Select(t => t.SchemaName).ToArray(),
                    CanUpdateTimelines = canEdit,
                    PublishScreenshots = state.Server.PublishScreenshots,
                    CanUpdatePublishScreenshots = canEdit,
                    ShowPublishScreenshots = snapshot.Get<bool>("screenshots.enabled"),
                    ShowEditServerCommands = canEdit
                }
            }, ConfigurationButtons.Next, ConfigurationResponseAction.None);
        }

        public State ConfirmPublishSettingsView(State state, SettingsServerTimeline[] timelines, bool publishScreenshots, bool acknowledgeTagMerge)
            => state.Server == null ? state : state with { Server = state.Server.SetTimelines(timelines).SetPublishScreenshots(publishScreenshots) };

        /// <summary>Saves the licence chosen, then the server; the page tells why the licence could not be.</summary>
        public async Task<Step> ConfigureFinishConfigurationViewAsync(State state, CancellationToken cancellationToken)
        {
            var error = state.LicenseError ?? (state.License == null ? null : await _licenseUpdater.SaveAsync(state.License, cancellationToken).ConfigureAwait(false));
            if (error == null)
                await SaveServerAsync(state, cancellationToken).ConfigureAwait(false);
            return (state with { FinishViewPreferences = new FinishViewPreferences { LicenseError = error } }, ConfigurationButtons.OkOnly, ConfigurationResponseAction.None);
        }

        /// <summary>
        /// Publishes the server's device and stores the server, its client settings with it, and synchronizes from now on.
        /// Choosing the local source removes the server and its client settings.
        /// </summary>
        private async Task SaveServerAsync(State state, CancellationToken cancellationToken)
        {
            var server = state.Server;
            if (server == null && (state.ConfigurationSource != ConfigurationSource.Local || _appSettings.GetSnapshot().GetServer() == null))
                return;
            if (server != null)
                await _serverApiClient.PublishDeviceAsync(server, SystemInfo.Current.MachineName, cancellationToken).ConfigureAwait(false);
            using (var updater = await _appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false))
            {
                if (server != null)
                    updater.SetServer(server);
                else
                {
                    updater.Delete(ServerKey);
                    updater.Delete(ServerClientSettingsService.SettingsKey);
                }
                await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
            }
            if (server == null)
                return;
            await _serverClientSettingsService.UpdateClientSettings(server, cancellationToken).ConfigureAwait(false);
            _serverSynchronizationScheduler.Schedule(server.Id, TimeSpan.Zero, true, false);
            _tagCombinationListScheduler.Schedule(TimeSpan.Zero);
        }

        private static bool IsThisDevice(SettingsServer server, string environmentId)
            => string.Equals(environmentId, server.Id.ToString(), StringComparison.OrdinalIgnoreCase);
    }
}
