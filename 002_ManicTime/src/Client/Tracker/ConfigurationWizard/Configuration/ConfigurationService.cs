using System;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.ConfigurationWizard.CloudCredentialsView;
using ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.Licensing;
using ManicTime.Client.Synchronization;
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
        public Step ConfigureConfigurationSourceView(State state) => throw NotYet();

        public State ConfirmConfigurationSourceView(State state, ConfigurationSource source) => throw NotYet();

        public Step ConfigureLocalLicenseView(State state) => throw NotYet();

        public (State, LicenseError?) ConfirmLocalLicenseView(State state, CreateLicense license) => throw NotYet();

        /// <summary>Both the cloud and the server credentials pages.</summary>
        public Step ConfigureCredentialsView(State state) => throw NotYet();

        public Task<State> ConfirmCloudCredentialsViewAsync(State state, CloudAuthorizationData data, CancellationToken cancellationToken) => throw NotYet();

        public Task<State> ConfirmServerCredentialsViewAsync(State state, SettingsServer server, CancellationToken cancellationToken) => throw NotYet();

        public Task<Step> ConfigureDeviceSelectionViewAsync(bool acknowledgeTakeoverPrompt, State state, CancellationToken cancellationToken) => throw NotYet();

        /// <param name="environmentId">The chosen device; null for a new device.</param>
        public State ConfirmDeviceSelectionView(State state, bool acknowledgeTakeoverOnConfirmPrompt, string environmentId, DeviceSelectionViewPreferences preferences) => throw NotYet();

        public Task<Step> ConfigurePublishSettingsViewAsync(State state, CancellationToken cancellationToken) => throw NotYet();

        public State ConfirmPublishSettingsView(State state, SettingsServerTimeline[] timelines, bool publishScreenshots, bool acknowledgeTagMerge) => throw NotYet();

        public Task<Step> ConfigureFinishConfigurationViewAsync(State state, CancellationToken cancellationToken) => throw NotYet();

        private static NotImplementedException NotYet() => new NotImplementedException(Issues.Licensing);
    }
}
