using Oblatix.ManicTime.Shared.Reporting.ReportQueries.RecentTags;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;
using Tests.App;
using Tests.LocalStore;

namespace Tests.Tracking
{
    /// <summary>The tracker, the away window and the export of the app started as the README says, driven through the window server.</summary>
    public class TrackingAppTests
    {
        /// <summary>
        /// Commands are sent only once the status item exists, so the first ones reach a running
        /// app.
        /// </summary>
        private static AppProcess Start(params (string, string)[] environment)
        {
            var app = new AppProcess(null, AppProcess.Trial, environment);
            app.WaitFor("status item added");
            return app;
        }

        [Fact]
        public void SwitchingApplicationsRecordsThemAndTheDocumentAPluginFinds()
        {
            using var app = Start(("MACOS_STUB_TRUSTED", "1"));
            var store = new TempStore(app.DataDir);
            app.Send("activate 4242 TextEdit \"notes.txt - TextEdit\" /Users/a/notes.txt");
            // Finder is activated only after the TextEdit entry is stored, so each switch is
            // recorded as its own activity.
            store.WaitFor(ChangeLogSchemas.Application, a => a.Count > 1);
            app.Send("activate 4343 Finder");

            // The tracker's own app is recorded first, at startup.
            Assert.Equal([("ManicTimeTracker", "ManicTimeTracker"), ("notes.txt - TextEdit", "TextEdit"), ("Finder", "Finder")],
                store.WaitFor(ChangeLogSchemas.Application, a => a.Count > 2));
            // The document name is the window title without the application suffix: "notes.txt -
            // TextEdit" gives "notes.txt".
            Assert.Equal([("notes.txt - TextEdit", "notes.txt")], store.WaitFor(ChangeLogSchemas.Document, _ => true));
        }

        [Fact]
        public void OffTheRecordNothingIsRecordedUntilBackOnTheRecord()
        {
            using var app = Start();
            var store = new TempStore(app.DataDir);
            // Both off-the-record choices are checked. Appending the choice to the names lets each
            // pass look only for its own entries.
            foreach (var choice in new[] { "OnOffTheRecord:", "OnOffTheRecordForFifteenMinutes:" })
            {
                app.Send("status");
                app.Send("click " + choice);
                foreach (var name in new[] { "Secret", "Public" })
                {
                    app.Send($"activate 5001 {name}{choice}");
                    // The pause gives the tracker time to see each activation while off the
                    // record.
                    Thread.Sleep(1500);
                }
                app.Send("status");
                var at = app.WaitFor("popover \"MainMenuPopup\"");
                app.Send("click btnPopUpOffTheRecord");
                app.WaitFor("(the click went to MouseHandlerNSViewOverlay)", at);
                // Public is still active when back on the record, so its entry shows that
                // recording resumed. Secret must never appear.
                store.WaitFor(ChangeLogSchemas.Application, a => a.Contains(($"Public{choice}", $"Public{choice}")));
            }

            Assert.DoesNotContain(store.WaitFor(ChangeLogSchemas.Application, _ => true), a => a.Name.StartsWith("Secret"));
        }

        [Fact]
        public async Task AfterIdleTheAwayWindowShowsThePeriodAndOkSavesTheTagsNotesAndBillableUnlessAnApplicationPreventsIdleSleep()
        {
            using var app = Start();
            // Player prevents idle sleep, and while that is observed, the first 400 s idle must
            // open no Away window.
            app.Send("prevent-idle 77 Player");
            app.Send("idle 400");
            Thread.Sleep(1500);
            app.Send("status");
            var at = app.WaitFor("popover \"MainMenuPopup\"");
            app.Send("click OnPreferences:");
            at = app.WaitFor("window \"Preferences\"", at);
            // This checks the whole output so far, not only what follows the popover.
            Assert.DoesNotContain("== window \"Away\"", app.Output);
            app.Send("click cbObserveApplicationPreventSleep");
            app.Send("close");
            at = app.WaitFor("closed window \"Preferences\"", at);

            app.Send("idle 400");
            Thread.Sleep(1500);
            app.Send("status");
            at = app.WaitFor("== window \"Away\"", at);
            // 400 s is 6m 40s. Matching only "6m 4" allows a few seconds of delay.
            at = app.WaitFor("lblDuration NSTextField \"6m 4", at);

            app.Send("click OK");
            // OK without a tag is refused. The next OK dismisses the message.
            at = app.WaitFor("\"You must enter at least one tag.\"", at);
            app.Send("click OK");
            app.Send("set cbTags work , projA");
            app.Send("set txtNotes Call with Ann");
            app.Send("click cbBillable");
            app.Send("click OK");
            app.WaitFor("closed window \"Away\"", at);

            var store = new TempStore(app.DataDir);
            var saved = store.Activities(ChangeLogSchemas.Tag).Single();
            // Billable is stored as the last tag of the group.
            Assert.Equal("work, projA, Billable", saved.Group);
            // The length is at least the 400 idle seconds, with 20 s allowed for delay.
            Assert.InRange((saved.Activity.EndTime - saved.Activity.StartTime).TotalSeconds, 400, 420);
            var recent = await new RecentTagsReport(store.Store).GetAsync(new GetRecentTagsQuery([store.Timeline(ChangeLogSchemas.Tag).PublishKey]), default);
            Assert.Equal(("Call with Ann", true), (recent.Single().Notes, recent.Single().TagCombination.EndsWith("Billable")));
        }

        [Fact]
        public void ExportWritesTheActivitiesOfTheChosenTimelineAndDates()
        {
            using var app = Start();
            var store = new TempStore(app.DataDir);
            app.Send("activate 4242 TextEdit");
            store.WaitFor(ChangeLogSchemas.Application, a => a.Count > 1);
            app.Send("idle 400");
            Thread.Sleep(1500);
            // Activity after the idle ends the away period, which opens the Away window.
            app.Send("activate 4343 Finder");
            var at = app.WaitFor("== window \"Away\"");
            app.Send("set cbTags work, projA");
            app.Send("click OK");
            app.WaitFor("closed window \"Away\"", at);

            string[] Export(string timeline, DateTime from, DateTime to)
            {
                // The day is part of the file name, so the two Applications exports do not
                // overwrite each other.
                var path = Path.Combine(app.Home, timeline + from.Day + ".csv");
                app.Send("status");
                app.Send("click menuExport");
                // Searching from the current output length skips the window lines of an earlier
                // export.
                var shown = app.WaitFor("== window \"Export data\"", app.Output.Length);
                app.Send($"select TimelinesDropdown \"{timeline}\"");
                app.Send($"set FromDate {from:yyyy-MM-dd}");
                app.Send($"set ToDate {to:yyyy-MM-dd}");
                app.Send("click Export");
                app.WaitFor("save panel \"Save CSV File\"", shown);
                app.Send("save " + path);
                app.WaitFor("closed window \"Export data\"", shown);
                return File.ReadAllLines(path);
            }

            var today = DateTime.Today;
            var applications = Export("Applications", today, today);
            Assert.Equal("Name,Start,End,Duration,Process", applications[0]);
            Assert.Contains(applications, line => line.StartsWith("TextEdit," + today.ToString("yyyy-MM-dd")) && line.EndsWith(",TextEdit"));
            // Values containing a comma are quoted in the CSV.
            Assert.Contains(Export("Tags", today, today), line => line.StartsWith("\"work, projA\",") && line.EndsWith(",\"work, projA\""));
            // Days with no activities give only the header line.
            Assert.Single(Export("Applications", today.AddDays(-2), today.AddDays(-1)));
        }
    }
}
