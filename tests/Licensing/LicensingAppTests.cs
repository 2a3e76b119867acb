using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;
using Tests.App;
using Tests.LocalStore;

namespace Tests.Licensing
{
    /// <summary>The wizard, the popup and the About window of the app started as the README says, with a fresh data folder.</summary>
    public class LicensingAppTests
    {
        private const string SourcePage = "Where should your data be kept?";

        [Fact]
        public void TheWizardsLocalTrialPathEndsWithAValidTrialThatThePopupAndAboutShowAndNothingIsRecordedBeforeIt()
        {
            using var app = new AppProcess();
            var at = app.ShowUntil(SourcePage);
            // Activity before any licence is chosen; none of it may be recorded.
            app.Send("activate 4242 TextEdit");
            app.Send("click Local");
            at = app.ShowUntil("cell \"Trial (Days left: 30)\"", at);
            // The pause puts the chosen time clearly after anything seen while the page waited.
            Thread.Sleep(1500);
            var chosen = DateTimeOffset.Now;
            app.Send("select mtxLicenseType 0");
            app.Send("click Next");
            at = app.ShowUntil("\"ManicTime configuration has successfully completed\"", at);
            app.Send("click Ok");
            at = app.WaitFor("closed window \"Configuration\"", at);

            app.Send("status");
            at = app.WaitFor("menuChangeLicense item \"Change license\" -> OnChangeLicense:", at);
            app.Send("click About");
            at = app.WaitFor("LicenseName NSTextField \"Trial\"", at);
            app.WaitFor("License1_2 NSTextField \"30 days left\"", at);
            var store = new TempStore(app.DataDir);
            // Wait for at least one activity; otherwise Assert.All would pass on an empty store.
            store.WaitFor(ChangeLogSchemas.Application, a => a.Count > 0);
            Assert.All(new[] { ChangeLogSchemas.Application, ChangeLogSchemas.ComputerUsage }.SelectMany(store.Activities), a => Assert.True(a.Activity.StartTime >= chosen));
        }

        [Fact]
        public void AProfessionalKeyIsRefused()
        {
            using var app = new AppProcess();
            var at = app.ShowUntil(SourcePage);
            app.Send("click Local");
            at = app.ShowUntil("tbLicenseKey NSTextField \"\" editable", at);
            app.Send("set tbLicenseName Jane Doe");
            app.Send("set tbLicenseKey ABCD-EFGH-IJKL-MNOP");
            app.Send("click Next");
            at = app.WaitFor("alert \"Invalid license\"", at);
            at = app.WaitFor("\"Invalid license key or name.\"", at);
            app.Send("click OK");
            // After the alert the page stays, with the refused key kept in its field.
            app.ShowUntil("tbLicenseKey NSTextField \"ABCD-EFGH-IJKL-MNOP\"", at);
        }

        [Fact]
        public void ClosingTheWizardWithoutALicenseAsksToShutDownAndYesQuits()
        {
            using var app = new AppProcess(null, null, ("MACOS_STUB_TRUSTED", "1"));
            var at = app.ShowUntil(SourcePage);
            app.Send("close");
            at = app.WaitFor("\"License type not selected\"", at);
            app.Send("click Yes");

            Assert.Equal(0, app.WaitForExit());
            Assert.Contains("Application stopped.", File.ReadAllText(Path.Combine(app.DataDir, "Logs", "ManicTimeTracker.log")));
        }
    }

    internal static class AppProcessExtensions
    {
        /// <summary>Shows the windows until the text is on screen (a page is shown once its step has run).</summary>
        public static int ShowUntil(this AppProcess app, string text, int from = 0)
        {
            // Sends "show" again every 2 seconds; the timeout of the 15th attempt (about 30
            // seconds in all) is thrown.
            for (var attempt = 1; ; attempt++)
            {
                app.Send("show");
                try
                {
                    return app.WaitFor(text, from, 2);
                }
                catch (TimeoutException) when (attempt < 15)
                {
                }
            }
        }
    }
}
