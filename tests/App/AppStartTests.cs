namespace Tests.App
{
    public class AppStartTests
    {
        [Fact]
        public void StartsShowsThePopupAndQuitEndsIt()
        {
            using var app = new AppProcess();
            app.WaitFor("status item added");
            app.Send("status");
            var popup = app.WaitFor("popover \"MainMenuPopup\"");
            // Searching from the popup's position ensures the OnQuit item belongs to this popup.
            app.WaitFor("-> OnQuit:", popup);

            app.Send("click OnQuit:");
            Assert.Equal(0, app.WaitForExit());
            Assert.Contains("Application stopped.", File.ReadAllText(Path.Combine(app.DataDir, "Logs", "ManicTimeTracker.log")));
        }
    }
}
