using ManicTime.Client.Licensing;
using Newtonsoft.Json.Linq;
using Tests.App;
using Tests.Licensing;
using Tests.Server;

namespace Tests.ConfigurationWizard
{
    /// <summary>The wizard's server and cloud paths, the app pointed at the server stand-in by its user settings.</summary>
    public class WizardServerPathTests : IDisposable
    {
        private readonly ServerStandIn _server = new ServerStandIn();

        public void Dispose() => _server.Dispose();

        /// <summary>A first start: no licence yet, so the wizard opens by itself.</summary>
        private AppProcess Start()
        {
            var settings = new JObject { ["publicServer"] = new JObject { ["url"] = _server.Url } };
            return new AppProcess(null, settings.ToString(), ("MACOS_STUB_TRUSTED", "1"));
        }

        [Fact]
        public void TheServerPathRefusesBadCredentialsThenTakesTheTrialOnTheLicencePageTakesOverTheDevicePickedAndPublishesTheTimelinesChosen()
        {
            // The server holds a licence, which the licence service does not confirm.
            File.WriteAllText(Path.Combine(_server.DataDir, "config.json"), ServerStandIn.Config.Replace("\"users\"", "\"licenseKey\": \"SRV-1234\", \"users\""));
            const string deviceId = "0b7c1a2e-5f64-4b8e-9a1d-3c2e4f5a6b7c";
            // An existing device file, so the device page offers "Old laptop" to take over.
            File.WriteAllText(Path.Combine(_server.DataDir, "devices", deviceId + ".json"),
                $$"""{"environmentId": "{{deviceId}}", "displayName": "Old laptop", "lastUpdateTime": "2024-05-01T10:00:00+00:00"}""");
            using var app = Start();
            var at = app.ShowUntil("btnServerOption");
            app.Send("click Server");
            // Wait for the empty URL field, so the set commands reach the page once it is shown.
            at = app.ShowUntil("tbServerUrl NSTextField \"\"", at);
            app.Send($"set tbServerUrl {_server.Url}");
            app.Send("set tbServerUsername alice");
            // A wrong password first, to check the refusal; the right one follows.
            app.Send("set tbServerPassword wrong");
            app.Send("click btnTestConnection");
            at = app.ShowUntil("labelConnectionStatus NSTextField \"Incorrect credentials\"", at);
            app.Send("set tbServerPassword secret");
            app.Send("click btnTestConnection");
            at = app.ShowUntil("labelConnectionStatus NSTextField \"Connection successful\"", at);

            app.Send("click Next");
            at = app.ShowUntil("labelStatus NSTextField \"License on the server is invalid.\"", at);
            // Entry 0 of the licence type list is the trial, as the final settings check shows.
            app.Send("select mtxLicenseType 0");
            app.Send("click Next");
            at = app.ShowUntil("Old laptop", at);
            app.Send("click rbPublishAsExistingDevice");
            app.Send("click Next");
            // Taking over an existing device asks for confirmation first.
            at = app.WaitFor("\"Are you sure you want to continue?\"", at);
            app.Send("click Yes");
            at = app.ShowUntil("check box \"Documents\" on", at);
            app.Send("click Documents");
            app.Send("click Next");
            at = app.ShowUntil("\"ManicTime configuration has successfully completed\"", at);
            app.Send("click Ok");
            at = app.WaitFor("closed window \"Configuration\"", at);

            app.Send("status");
            app.WaitFor("menuConfigureServer item \"Server settings\"", at);
            var device = JObject.Parse(File.ReadAllText(Path.Combine(_server.DataDir, "devices", deviceId + ".json")));
            Assert.Equal(["ManicTime/Tags", "ManicTime/Applications", "ManicTime/ComputerUsage"], device["timelines"].Select(t => (string)t["schemaName"]));
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(app.DataDir, "UserSettings.json")));
            Assert.Equal(deviceId, (string)settings["server"]["Id"]);
            Assert.Equal(LicenseType.Trial, settings["license"]["LicenseType"].ToObject<LicenseType>());
            // The warning for a missing licence type must never have appeared on this path.
            Assert.DoesNotContain("License type not selected", app.Output);
            Assert.Equal(10, (int)settings["serverClientSettings"]["tracking"]["awayWhenInactiveFor"]);
        }

        [Fact]
        public void TheCloudPathSignsInAndTheLicenceServiceRefuses()
        {
            using var app = Start();
            var at = app.ShowUntil("btnCloudOption");
            app.Send("click Cloud");
            // The web view stub prints each loaded address, so the sign-in's redirect back with a
            // code shows here.
            at = app.WaitFor("[web] http://localhost:4005/?code=", at);
            app.WaitFor("alert \"Invalid license\"", at);
            // A licence the service refuses is never saved.
            Assert.Null(JObject.Parse(File.ReadAllText(Path.Combine(app.DataDir, "UserSettings.json")))["license"]);
        }
    }
}
