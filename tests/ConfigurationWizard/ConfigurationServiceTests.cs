using ManicTime.Client;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.ServerClientSettings;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Synchronization.ServerClient;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using ManicTime.Mac.HttpRequestSending;
using Oblatix.ManicTime.Shared.AppSettings;
using Tests.Server;
using Source = ManicTime.Client.ConfigurationWizard.ConfigurationSourceView.ConfigurationSource;

namespace Tests.ConfigurationWizard
{
    /// <summary>The wizard's server rules against the server stand-in, with a server already stored.</summary>
    public class ConfigurationServiceTests : IDisposable
    {
        private readonly ServerStandIn _server = new ServerStandIn();
        private readonly GlobalAppSettings _settings = new GlobalAppSettings();
        private readonly ServerApiClient _api = new ServerApiClient(new MacHttpMessageHandlerFactory());
        private readonly ConfigurationService _service;
        private readonly SettingsServer _stored;

        public ConfigurationServiceTests()
        {
            _settings.SetClientDefaults();
            // A fresh temp data folder, so stored settings do not carry over between tests.
            _settings.Defaults = _settings.Defaults.Update("paths.dataDir", Directory.CreateTempSubdirectory("data").FullName);
            _service = new ConfigurationService(_settings, null, null, null, null, _api, null, new ServerClientSettingsService(_settings, _api), null, null);
            _stored = new SettingsServer(Guid.NewGuid(), _server.Url, new PasswordServerCredentials("alice", "secret"), [], true);
            // A constructor cannot await, so this blocks on the updater and the commit.
            using var updater = _settings.GetUpdaterAsync().Result;
            updater.SetServer(_stored);
            // Stored client settings, so the test can see that finishing removes them along with
            // the server.
            updater.Update(ServerClientSettingsService.SettingsKey, new { tracking = new { awayWhenInactiveFor = 10 } }, UpdateOptions.CreateIfMissing);
            updater.CommitAsync().Wait();
        }

        public void Dispose() => _server.Dispose();

        [Fact]
        public async Task FinishingWithTheLocalSourceRemovesTheServerAndItsClientSettings()
        {
            // With the local source, both the server and its client settings must be gone
            // afterwards.
            await _service.ConfigureFinishConfigurationViewAsync(new ConfigurationState { ConfigurationSource = Source.Local }, CancellationToken.None);

            var snapshot = _settings.GetSnapshot();
            Assert.Null(snapshot.GetServer());
            Assert.Null(snapshot.Get(ServerClientSettingsService.SettingsKey));
        }
    }
}
