using Newtonsoft.Json.Linq;
using Tests.App;

namespace Tests.Server
{
    /// <summary>The app pointed at the server stand-in by its user settings.</summary>
    public class ServerAppTests : IDisposable
    {
        private readonly ServerStandIn _server = new ServerStandIn();

        public void Dispose() => _server.Dispose();

        /// <summary>
        /// The public server URL points at the same local server. The $type value names the
        /// credentials class and assembly that the settings are read into.
        /// </summary>
        private AppProcess Start(string serverUrl, string password = "secret")
        {
            return new AppProcess(null, new JObject
            {
                ["publicServer"] = new JObject { ["url"] = _server.Url },
                ["server"] = new JObject
                {
                    ["Id"] = Guid.NewGuid(),
                    ["Url"] = serverUrl,
                    ["Credentials"] = new JObject
                    {
                        ["$type"] = "ManicTime.Client.ServerCommunication.PasswordServerCredentials, ManicTime.Client",
                        ["UserName"] = "alice",
                        ["Password"] = password
                    }
                }
            }.ToString());
        }

        /// <summary>
        /// Never asserts: after about 10 s it just returns, and the next step fails instead.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
        }

        [Fact]
        public void ThePopupShowsTheServersSendNowViewWithTheTagListsSynced()
        {
            using var app = Start(_server.Url);
            app.WaitFor("status item added");
            // The tag lists file appears after the first sync, so the popup opened next shows a
            // sync time.
            WaitUntil(() => File.Exists(Path.Combine(app.DataDir, "TagCombinationLists.json")));
            app.Send("status");
            var popup = app.WaitFor("popover \"MainMenuPopup\"");
            app.WaitFor("menuConfigureServer item \"Server settings\"", popup);
            // Only output from the popover on is searched; the sync time is shown as relative text
            // ending in "ago".
            Assert.Matches("lblTagsSyncedAt NSTextField \"[^\"]* ago\"", app.Output[popup..]);
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(app.DataDir, "UserSettings.json")));
            // 10 comes from clientSettings in ServerStandIn.Config, not from the client's own
            // default.
            Assert.Equal(10, (int)settings["serverClientSettings"]["tracking"]["awayWhenInactiveFor"]);
        }

        [Fact]
        public void ASyncErrorOpensTheErrorWindowWhoseSendPostsTheReportAndKeepsTheEmail()
        {
            // Nothing listens on the free port, so the first sync fails.
            using var app = Start($"http://127.0.0.1:{ServerStandIn.FreePort()}");
            app.WaitFor("status item added");
            // The log line shows the failure happened before the popup is opened.
            WaitUntil(() => File.ReadAllText(Path.Combine(app.DataDir, "Logs", "ManicTimeTracker.log")).Contains("Fetching the tag combination lists failed"));
            app.Send("status");
            var popup = app.WaitFor("lblTagsSyncedAt NSTextField \"Error syncing\"");

            app.Send("click btnTagSyncError");
            var window = app.WaitFor("window \"Send error report\"", popup);
            app.Send("set tbEmail bob@example.com");
            app.Send("click Send");
            app.WaitFor("closed window \"Send error report\"", window);

            // Exactly one report file must reach the server.
            Assert.Contains("<Email>bob@example.com</Email>", File.ReadAllText(Directory.GetFiles(Path.Combine(_server.DataDir, "errorReports")).Single()));
            // The entered email is kept in the user settings for the next report.
            Assert.Equal("bob@example.com", (string)JObject.Parse(File.ReadAllText(Path.Combine(app.DataDir, "UserSettings.json")))["errorReports"]["email"]);
        }

        [Fact]
        public void AServerRefusingTheCredentialsAtTheStartOpensTheWizard()
        {
            using var app = Start(_server.Url, "wrong");
            // The server refuses the wrong password at start, which opens the configuration
            // wizard.
            app.WaitFor("window \"Configuration\" [ConfigurationWizardShellView]");
        }
    }
}
