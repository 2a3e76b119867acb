using ManicTime.Client;
using ManicTime.Client.ServerClientSettings;
using ManicTime.Client.Synchronization;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Tests.StartupServices
{
    public class SettingsStartupServicesTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own data directory,
        /// which Dispose removes with its contents.
        /// </summary>
        private readonly string _dataDir = Directory.CreateTempSubdirectory("settings").FullName;

        public void Dispose() => Directory.Delete(_dataDir, true);

        private string UserFile => Path.Combine(_dataDir, GlobalAppSettings.UserSettingsFileName);

        /// <summary>
        /// The user file is written before the settings are built and the data directory is pointed
        /// at it, so the services read and rewrite this file. The read-only source is layered on
        /// top.
        /// </summary>
        private GlobalAppSettings Create(string userJson, string readOnlyJson = "{}")
        {
            File.WriteAllText(UserFile, userJson);
            var settings = new GlobalAppSettings();
            settings.SetClientDefaults();
            settings.Defaults = settings.Defaults.Update("paths.dataDir", _dataDir);
            settings.AddReadOnlySource(new MemorySettingsSource(new DynamicSettings(readOnlyJson)));
            return settings;
        }

        [Fact]
        public async Task UserValuesOfSettingsThatAReadOnlySourceSetsAreDropped()
        {
            // Both sources set screenshots.enabled and the quality, so these must leave the user
            // file. Only the user sets awayWhenInactiveFor, so it must stay.
            var settings = Create("{\"screenshots\":{\"enabled\":true},\"tracking\":{\"awayWhenInactiveFor\":9,\"screenshots\":{\"settings\":{\"quality\":70}}}}",
                "{\"screenshots\":{\"enabled\":false},\"tracking\":{\"screenshots\":{\"settings\":{\"quality\":80}}}}");

            await new PatchConflictingServerSettingsStartupService(settings).StartAsync(CancellationToken.None);

            var user = new DynamicSettings(File.ReadAllText(UserFile));
            Assert.False(user.Contains("screenshots.enabled"));
            Assert.False(user.Contains("tracking.screenshots.settings.quality"));
            Assert.Equal(9, (int)user.Get("tracking.awayWhenInactiveFor"));
            // The effective value now comes from the read-only source.
            Assert.Equal(80, settings.GetSnapshot().Get<int>("tracking.screenshots.settings.quality"));
        }

        [Fact]
        public async Task AServerInAnOlderShapeIsRewrittenOnceInTheCurrentOne()
        {
            // Lower-case url and oldField are the older shape. The current one writes Url and
            // PublishScreenshots.
            var settings = Create("{\"server\":{\"url\":\"http://127.0.0.1:1/\",\"oldField\":1}}");
            await new SettingsServerMigratorStartupService(settings).StartAsync(CancellationToken.None);
            var user = new DynamicSettings(File.ReadAllText(UserFile));
            Assert.Equal("http://127.0.0.1:1/", (string)user.Get("server.Url"));
            Assert.False(user.Contains("server.oldField"));
            Assert.False((bool)user.Get("server.PublishScreenshots"));

            // The next start reads the rewritten file and leaves it as it is.
            settings = Create(File.ReadAllText(UserFile));
            // Any write would replace this epoch timestamp, so keeping it proves the second start
            // wrote nothing.
            File.SetLastWriteTimeUtc(UserFile, DateTime.UnixEpoch);
            await new SettingsServerMigratorStartupService(settings).StartAsync(CancellationToken.None);
            Assert.Equal(DateTime.UnixEpoch, File.GetLastWriteTimeUtc(UserFile));
        }
    }
}
