using System;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.ConfigurationWizard.CloudCredentialsView;
using ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.ConfigurationWizard.FinishConfigurationView;
using ManicTime.Client.ConfigurationWizard.LocalLicenseView;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using ManicTime.Client.Licensing;
using ManicTime.Client.Synchronization;
using Oblatix.ManicTime.Shared.AppSettings;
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

        public ConfigurationService(GlobalAppSettings appSettings, ILR lr, LicenseUpdater licenseUpdater, IObservableLicenseStatus licenseStatus)
        {
            _appSettings = appSettings;
            _lr = lr;
            _licenseUpdater = licenseUpdater;
            _licenseStatus = licenseStatus;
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

        public Step ConfigureLocalLicenseView(State state)
        {
            var canChangeLicense = _appSettings.GetSnapshot().CanUpdate(SettingsBasedLicenseProvider.LicenseKey);
            return (state with
            {
                LocalLicenseViewPreferences = new LocalLicenseViewPreferences
                {
                    License = _lr.Get(),
                    CanChangeLicense = canChangeLicense,
                    Message = canChangeLicense ? null : LocalLicenseViewPreferences.LocalLicenseMessage.LicenseOnServer,
                    IsLicenseValid = _licenseStatus.LicenseStatus.IsValid()
                }
            }, ConfigurationButtons.Next, ConfigurationResponseAction.None);
        }

        public (State, LicenseError?) ConfirmLocalLicenseView(State state, CreateLicense license)
        {
            var error = _licenseUpdater.Check(license);
            return (error == null ? state with { License = license } : state, error);
        }

        /// <summary>Both the cloud and the server credentials pages; the cloud page moves on by itself once signed in.</summary>
        public Step ConfigureCredentialsView(State state)
        {
            var snapshot = _appSettings.GetSnapshot();
            var canEdit = snapshot.CanUpdate(ServerKey);
            return (state with
            {
                CredentialsViewPreferences = new CredentialsViewPreferences
                {
                    Url = snapshot.GetServer()?.Url ?? string.Empty,
                    Username = string.Empty,
                    Password = string.Empty,
                    DisableEditServer = !canEdit,
                    DisableEditUser = !canEdit
                }
            }, state.ConfigurationSource == ConfigurationSource.Cloud ? ConfigurationButtons.Back : ConfigurationButtons.Next, ConfigurationResponseAction.None);
        }

        public Task<State> ConfirmCloudCredentialsViewAsync(State state, CloudAuthorizationData data, CancellationToken cancellationToken) => throw NotYet();

        public Task<State> ConfirmServerCredentialsViewAsync(State state, SettingsServer server, CancellationToken cancellationToken) => throw NotYet();

        public Task<Step> ConfigureDeviceSelectionViewAsync(bool acknowledgeTakeoverPrompt, State state, CancellationToken cancellationToken) => throw NotYet();

        /// <param name="environmentId">The chosen device; null for a new device.</param>
        public State ConfirmDeviceSelectionView(State state, bool acknowledgeTakeoverOnConfirmPrompt, string environmentId, DeviceSelectionViewPreferences preferences) => throw NotYet();

        public Task<Step> ConfigurePublishSettingsViewAsync(State state, CancellationToken cancellationToken) => throw NotYet();

        public State ConfirmPublishSettingsView(State state, SettingsServerTimeline[] timelines, bool publishScreenshots, bool acknowledgeTagMerge) => throw NotYet();

        /// <summary>Saves the licence chosen; the page tells why it could not be.</summary>
        public async Task<Step> ConfigureFinishConfigurationViewAsync(State state, CancellationToken cancellationToken)
        {
            var error = state.License == null ? null : await _licenseUpdater.SaveAsync(state.License, cancellationToken).ConfigureAwait(false);
            return (state with { FinishViewPreferences = new FinishViewPreferences { LicenseError = error } }, ConfigurationButtons.OkOnly, ConfigurationResponseAction.None);
        }

        private static NotImplementedException NotYet() => new NotImplementedException(Issues.Server);
    }
}
