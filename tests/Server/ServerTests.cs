using System.Net;
using System.Reactive.Subjects;
using ManicTime.Client;
using ManicTime.Client.ErrorCodeHandling;
using ManicTime.Client.ServerClientSettings;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.ServerCommunication.V3;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Synchronization.Screenshots;
using ManicTime.Client.Synchronization.ServerClient;
using ManicTime.Client.TagCombinations.ServerTagCombinations;
using ManicTime.Client.VersionService;
using ManicTime.Mac;
using ManicTime.Mac.HttpRequestSending;
using ManicTime.Mac.StartupServices.VersionCheck;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.PublicServer;
using Oblatix.ManicTime.Shared.Reporting;
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Store;
using Oblatix.ManicTime.Shared.SystemInformation;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace Tests.Server
{
    /// <summary>The client's server classes, joined as the app joins them, against the server stand-in.</summary>
    public class ServerTests : IDisposable
    {
        private readonly ServerStandIn _server = new ServerStandIn();
        private readonly GlobalAppSettings _settings = new GlobalAppSettings();
        private readonly ServerApiClient _api = new ServerApiClient(new MacHttpMessageHandlerFactory());
        /// <summary>
        /// A real IHttpClientFactory from the service collection, as the app gets one.
        /// </summary>
        private readonly IHttpClientFactory _httpClientFactory = new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>();

        public ServerTests()
        {
            _settings.SetClientDefaults();
            // A fresh data folder per test. The public server URL points at the local server.
            _settings.Defaults = _settings.Defaults.Update("paths.dataDir", Directory.CreateTempSubdirectory("data").FullName).Update("publicServer.url", _server.Url);
            // Called once the URL above is in the settings.
            ServiceUrls.Initialize(_settings);
            // SystemInfo.Current is static and shared across tests; ??= keeps one already set.
            SystemInfo.Current ??= new DotnetCoreSystemInfo(DateTimeOffset.Now, null, null, null, null, new Version(1, 0), "Tests");
        }

        public void Dispose() => _server.Dispose();

        /// <summary>
        /// A new id on every call, so each server gets its own device file. Both timelines are
        /// homed on the device.
        /// </summary>
        private SettingsServer Server(string password = "secret")
            => new SettingsServer(Guid.NewGuid(), _server.Url, new PasswordServerCredentials("alice", password),
                new[] { new SettingsServerTimeline(ChangeLogSchemas.Application.Type.Name, TimelineHome.Device), new SettingsServerTimeline(ChangeLogSchemas.Tag.Type.Name, TimelineHome.Device) }, false);

        [Fact]
        public async Task TestServerConnectionTellsGoodCredentialsBadOnesOtherAnswersAndNoAnswer()
        {
            var test = new TestServerConnection(_api);
            var minVersion = ServerFeatures.GetMinServerVersionForFeature(ServerFeatures.ServerTagTimeline);

            var server = await test.TestAsync(_server.Url, "alice", "secret", minVersion, default);
            Assert.Equal("alice", ((PasswordServerCredentials)server.Credentials).UserName);
            // A wrong password gives an authentication error, not a version error.
            await Assert.ThrowsAsync<ManicTimeAuthenticationException>(() => test.TestAsync(_server.Url, "alice", "wrong", minVersion, default));
            // A URL that does not answer as the server does is reported as an unsupported version.
            await Assert.ThrowsAsync<ServerVersionNotSupportedException>(() => test.TestAsync(_server.Url + "/other", "alice", "secret", minVersion, default));
            // The server is older than the required 99.0.
            await Assert.ThrowsAsync<ServerVersionNotSupportedException>(() => test.TestAsync(_server.Url, "alice", "secret", new Version(99, 0), default));
            // With nothing listening, the plain HttpRequestException comes through.
            await Assert.ThrowsAsync<HttpRequestException>(() => test.TestAsync($"http://127.0.0.1:{ServerStandIn.FreePort()}", "alice", "secret", minVersion, default));
        }

        [Fact]
        public async Task ASyncRoundSendsTheActivitiesAndAServerErrorIsReportedWithItsHelp()
        {
            var service = new ServerSynchronizationService(_api, new TestTimelines(), new TestActivities(), new ScreenshotSynchronization(new ScreenshotStore(_settings), _api, _settings));
            var lastSynchronization = new LastSynchronizationService(service, new Subject<ServerTagCombinationListSynchronizationStatusChanged>());
            await lastSynchronization.StartAsync(default);
            var server = Server().SetPublishScreenshots(true);
            // Deleting after sync is what lets the later check find the local screenshot gone.
            _settings.Defaults = _settings.Defaults.Update("tracking.screenshots.deleteAfterSync", true);
            var screenshot = new ScreenshotStore(_settings).GetNewScreenshotPath(DateTimeOffset.Now);
            File.WriteAllText(screenshot, "jpeg");
            // The device is published before syncing and listed with the server id as its
            // environment id.
            await _api.PublishDeviceAsync(server, "Mac", default);
            Assert.Contains(await _api.GetEnvironmentsAsync(server, default), e => e.EnvironmentId == server.Id.ToString() && e.DisplayName == "Mac");

            await service.SynchronizeAsync(server, default);
            Assert.Null(lastSynchronization.LastSynchronizationError);
            Assert.NotEqual(DateTime.MinValue, lastSynchronization.LastSuccessfullSync);
            var device = Path.Combine(_server.DataDir, "devices", server.Id + ".json");
            // Group 7 is resolved through GetGroupsAsync to "Editor".
            Assert.Contains("\"groupName\": \"Editor\"", File.ReadAllText(device));
            // Activity 2 starts and ends at the same instant and is not sent.
            Assert.DoesNotContain("\"id\": 2,", File.ReadAllText(device));
            Assert.Contains("\"notes\": \"Met the client\"", File.ReadAllText(device));
            Assert.Equal("jpeg", File.ReadAllText(Path.Combine(_server.DataDir, "screenshots", server.Id.ToString(), Path.GetFileName(screenshot))));
            Assert.False(File.Exists(screenshot));

            // Without its device file the next sync fails with a server error code.
            File.Delete(device);
            await service.SynchronizeAsync(server, default);
            // The syncing flag is cleared even when the round fails.
            Assert.False(lastSynchronization.IsTimelinesSyncing);
            var error = Assert.IsType<ErrorCodeException>(lastSynchronization.LastSynchronizationError);
            var filter = ErrorCodeFilter.CreateFromErrorCodeAndClientInfo(ExceptionInfo.Create(error).ErrorCodeInfo, SystemInfo.Current, null);
            // The help message matches the DeviceNotFound entry in ServerStandIn.Config.
            Assert.Equal("Configure the server again.", new ErrorCodeResourceCache(_httpClientFactory).GetHelp(filter, "en").Message);
        }

        [Fact]
        public async Task TheServersClientSettingsWinOverTheUsersAndA401CarriesTheAuthenticationTypes()
        {
            // The server's client settings are added as a read-only source above the user's.
            _settings.AddReadOnlySource(new ServerClientSettingsSource(null, _settings));
            using (var updater = await _settings.GetUpdaterAsync())
            {
                updater.Update("tracking.awayWhenInactiveFor", 3);
                // The server is set in the same commit, so the settings fetch has a server to ask.
                updater.SetServer(Server());
                await updater.CommitAsync();
            }
            var service = new ServerClientSettingsService(_settings, _api);

            // Null uses the server set above.
            await service.UpdateClientSettings(null, default);
            Assert.Equal(10, _settings.GetSnapshot().Get<int>("tracking.awayWhenInactiveFor"));
            // 3 is replaced by the server's 10, and the key can no longer be changed.
            Assert.False(_settings.GetSnapshot().CanUpdate("tracking.awayWhenInactiveFor"));

            // A wrong password gives 401, with the authentication types read from the response
            // headers.
            var unauthorized = await Assert.ThrowsAsync<HttpStatusCodeException>(() => service.UpdateClientSettings(Server("wrong"), default));
            Assert.Equal(HttpStatusCode.Unauthorized, unauthorized.StatusCode);
            Assert.Equal(new[] { "Basic" }, unauthorized.Headers.GetAuthenticationTypes());
        }

        [Fact]
        public async Task AVersionIsReportedOnlyWhenNewer()
        {
            var checker = new VersionChecker(new VersionServiceClient(_httpClientFactory));
            var config = Path.Combine(_server.DataDir, "config.json");
            // The running server reads the rewritten file, as the second check shows.
            File.WriteAllText(config, ServerStandIn.Config.Replace("2099.1", "0.9"));

            await checker.CheckForNewVersionAsync(default);
            // 0.9 is older than the 1.0 in SystemInfo, so no update is reported.
            Assert.False(checker.VersionUpdateAvailable);

            File.WriteAllText(config, File.ReadAllText(config).Replace("0.9", "2099.1"));
            await checker.CheckForNewVersionAsync(default);
            Assert.Equal("2099.1", checker.NewVersionDetails.Version);
        }

        private class TestTimelines : ITimelineService
        {
            /// <summary>
            /// The keys match the ones GetActivitiesAsync uses.
            /// </summary>
            public Task<IEnumerable<Timeline>> GetTimelinesAsync(CancellationToken cancellationToken)
                => Task.FromResult<IEnumerable<Timeline>>(new[] { new Timeline("applications", ChangeLogSchemas.Application), new Timeline("tags", ChangeLogSchemas.Tag) });
        }

        /// <summary>
        /// Only the members the sync calls are implemented; the rest throw NotSupportedException.
        /// </summary>
        private class TestActivities : IActivityReportDatabase, IEntityReportDatabase
        {
            public IEntityReportDatabase EntityReportDatabase => this;

            public Task<IReadOnlyDictionary<string, ActivityReportActivity[]>> GetActivitiesAsync(string[] timelineKeys, DateTime from, DateTime to, CancellationToken cancellationToken)
                => Task.FromResult<IReadOnlyDictionary<string, ActivityReportActivity[]>>(new Dictionary<string, ActivityReportActivity[]>
                {
                    ["applications"] = new[]
                    {
                        new ActivityReportActivity { ActivityId = 1, GroupId = 7, Name = "notes.txt", StartTime = DateTimeOffset.Now.AddHours(-1), EndTime = DateTimeOffset.Now },
                        new ActivityReportActivity { ActivityId = 2, Name = "zero length", StartTime = DateTimeOffset.Now.Date, EndTime = DateTimeOffset.Now.Date }
                    },
                    ["tags"] = new[] { new ActivityReportActivity { ActivityId = 3, Name = "Project A", Notes = "Met the client", StartTime = DateTimeOffset.Now.AddHours(-2), EndTime = DateTimeOffset.Now.AddHours(-1) } }
                });

            public Task<TimelineReport> GetReportAsync(string timelineKey, CancellationToken cancellationToken) => throw new NotSupportedException();

            public Task<IEnumerable<ReportGroupList>> GetGroupListsAsync(string timelineKey, int[] groupListIds, CancellationToken cancellationToken) => throw new NotSupportedException();

            public Task<IEnumerable<ReportGroup>> GetGroupsAsync(string timelineKey, int[] groupIds, CancellationToken cancellationToken)
                => Task.FromResult<IEnumerable<ReportGroup>>(new[] { new ReportGroup { GroupId = 7, Name = "Editor" } });

            public Task<IEnumerable<ReportFolder>> GetFoldersAsync(string timelineKey, int[] folderIds, CancellationToken cancellationToken) => throw new NotSupportedException();
        }
    }
}
