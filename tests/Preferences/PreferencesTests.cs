using Tests.App;

namespace Tests.Preferences
{
    /// <summary>The Preferences window, run at login and the accessibility prompt, through the running app.</summary>
    public class PreferencesTests
    {
        /// <summary>
        /// Reads the saved file, so the checks cover what was persisted, not only what the window
        /// shows.
        /// </summary>
        private static string UserSettings(AppProcess app) => File.ReadAllText(Path.Combine(app.DataDir, "UserSettings.json"));

        /// <summary>
        /// Output offsets: each WaitFor searches from `from` onward, so an earlier line with the
        /// same text is not matched. Returns the offset of the Preferences window line.
        /// </summary>
        private static int OpenPreferences(AppProcess app, int from = 0)
        {
            app.Send("status");
            from = app.WaitFor("popover \"MainMenuPopup\"", from);
            app.Send("click OnPreferences:");
            return app.WaitFor("window \"Preferences\"", from);
        }

        /// <summary>
        /// The close is sent before waiting, and the wait starts at `from`, so the closed line
        /// found belongs to this window.
        /// </summary>
        private static int ClosePreferences(AppProcess app, int from) => app.WaitFor("closed window \"Preferences\"", Send(app, from, "close"));

        /// <summary>
        /// Returns `from` unchanged so the call can sit inside the start offset of the next wait.
        /// </summary>
        private static int Send(AppProcess app, int from, params string[] commands)
        {
            foreach (var command in commands)
                app.Send(command);
            return from;
        }

        private static void WaitUntil(Func<bool> condition)
        {
            // Up to 200 polls 100 ms apart, about 20 s. The last assert fails the test if the
            // condition never held.
            for (var i = 0; i < 200 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        /// <summary>Quits the app and waits for it, so that the next test finds the plug-ins' ports free.</summary>
        private static void Quit(AppProcess app)
        {
            app.Send("quit");
            Assert.Equal(0, app.WaitForExit());
        }

        private static AppProcess Restart(AppProcess app, params (string, string)[] environment)
        {
            Quit(app);
            app.Dispose();
            // The same home keeps the data folder and settings across the restart. The environment
            // must be given again for the new process.
            var next = new AppProcess(app.Home, null, environment);
            next.WaitFor("status item added");
            return next;
        }

        [Fact]
        public void ShowsTheSettingsSavesThemOnCloseAndKeepsAwayAfterOnlyFrom1To120()
        {
            // A fresh home, so the data folder holds only the file written below.
            var home = Directory.CreateTempSubdirectory("home").FullName;
            var dataDir = Path.Combine(home, "Library", "Application Support", "ManicTime");
            Directory.CreateDirectory(dataDir);
            // A deployment file in the data folder sets the update check: it cannot be changed.
            File.WriteAllText(Path.Combine(dataDir, "ManicTimeTrackerSettings.json"), "{\"automaticVersionCheck\":{\"enabled\":false}}");
            var app = new AppProcess(home, null, ("MACOS_STUB_TRUSTED", "1"));
            try
            {
                app.WaitFor("status item added");
                var at = OpenPreferences(app);
                // Shown off and disabled because the file in the data folder fixes it.
                app.WaitFor("ctrlCheckForUpdates check box \"Check for updates\" off disabled", at);
                // The default is 5 minutes.
                app.WaitFor("txtAwayAfterXMinutesOfInactivity NSTextField \"5\" editable", at);
                // Saves 17 and unchecks the away window, both checked after the restart.
                at = ClosePreferences(app, Send(app, at, "set txtAwayAfterXMinutesOfInactivity 17", "click cbShowAwayViewAfterInactivity"));

                at = OpenPreferences(app, at);
                app.WaitFor("txtAwayAfterXMinutesOfInactivity NSTextField \"17\"", at);
                // 121 is outside 1–120 and is not saved, so the file still holds 17.
                ClosePreferences(app, Send(app, at, "set txtAwayAfterXMinutesOfInactivity 121"));
                Assert.Contains("\"awayWhenInactiveFor\": 17", UserSettings(app));

                app = Restart(app, ("MACOS_STUB_TRUSTED", "1"));
                at = OpenPreferences(app);
                app.WaitFor("cbShowAwayViewAfterInactivity check box \"Show away window after inactivity\" off", at);
                app.WaitFor("txtAwayAfterXMinutesOfInactivity NSTextField \"17\"", at);
                Quit(app);
            }
            finally
            {
                app.Dispose();
            }
        }

        [Fact]
        public void RunAtLoginIsWrittenToTheLaunchAgentAndReadBack()
        {
            var app = new AppProcess(null, null, ("MACOS_STUB_TRUSTED", "1"));
            try
            {
                app.WaitFor("status item added");
                var agent = Path.Combine(app.Home, "Library", "LaunchAgents", "com.ManicTime.mac.start.plist");
                // The text must match exactly, including the newline and two tabs before the
                // value.
                Assert.Contains("<key>RunAtLoad</key>\n\t\t<true />", File.ReadAllText(agent));

                var at = OpenPreferences(app);
                app.WaitFor("ctrlStartOnStartup check box \"Start on startup\" on", at);
                at = ClosePreferences(app, Send(app, at, "click ctrlStartOnStartup"));
                Assert.Contains("<key>RunAtLoad</key>\n\t\t<false />", File.ReadAllText(agent));

                // A saved "off" is kept at the next start, and read back.
                app = Restart(app, ("MACOS_STUB_TRUSTED", "1"));
                // Starting again did not rewrite the agent back to true.
                Assert.Contains("<false />", File.ReadAllText(agent));
                app.WaitFor("ctrlStartOnStartup check box \"Start on startup\" off", OpenPreferences(app));
                Quit(app);
            }
            finally
            {
                app.Dispose();
            }
        }

        [Fact]
        public void TurningScreenshotsOffDeletesTheScreenshotFolder()
        {
            // A one-second interval so a screenshot appears quickly.
            using var app = new AppProcess(null, "{\"screenshots\":{\"enabled\":true},\"tracking\":{\"screenshots\":{\"settings\":{\"interval\":\"00:00:01\"}}}}",
                ("MACOS_STUB_TRUSTED", "1"), ("MACOS_STUB_SCREEN_CAPTURE", "1"));
            app.WaitFor("status item added");
            var folder = Path.Combine(app.DataDir, "Screenshots");
            // The folder must exist with a capture before screenshots are turned off, or the
            // deletion check proves nothing.
            WaitUntil(() => Directory.Exists(folder) && Directory.GetFiles(folder, "*.jpg").Length > 0);

            var at = OpenPreferences(app);
            app.WaitFor("ctrlEnableScreenshots check box \"Enable screenshots\" on", at);
            ClosePreferences(app, Send(app, at, "click ctrlEnableScreenshots"));
            Assert.False(Directory.Exists(folder));
            // 2.5 s spans two intervals, so a capture still running would have recreated the
            // folder.
            Thread.Sleep(2500);
            Assert.False(Directory.Exists(folder));
            Quit(app);
        }

        [Fact]
        public void TheAccessibilityPromptShowsUntrustedUntilDontShowAgainAndNeverTrusted()
        {
            // Without the trusted variable the accessibility prompt opens at start.
            var app = new AppProcess();
            try
            {
                var at = app.WaitFor("window \"Accessibility\"");
                app.WaitFor("closed window \"Accessibility\"", Send(app, at, "click cbDontShowAgain", "click btnOnSkip:"));
                // The setting is written after the window closes, so it is polled for.
                WaitUntil(() => File.Exists(Path.Combine(app.DataDir, "UserSettings.json")) && UserSettings(app).Contains("\"dontShowAccessibilityView\": true"));

                app = Restart(app);
                // Output holds only the new process, so this checks the prompt stayed hidden after
                // the restart.
                Assert.DoesNotContain("Accessibility", app.Output);
                Quit(app);
            }
            finally
            {
                app.Dispose();
            }

            // A fresh home with the trusted variable: the prompt never shows, even without the
            // saved setting.
            using var trusted = new AppProcess(null, null, ("MACOS_STUB_TRUSTED", "1"));
            trusted.WaitFor("status item added");
            Assert.DoesNotContain("Accessibility", trusted.Output);
            Quit(trusted);
        }
    }
}
