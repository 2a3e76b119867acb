using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Tests.Plugins
{
    public class ScriptPluginTests
    {
        [Fact]
        public void ScriptsGiveTheirDocumentAndPrivateFlag()
        {
            // Both services come from the same loaded plug-in, so a process id gives the document
            // and the status from the same script result.
            var documents = LoadedPlugins.Service<IDocumentRetreiver>("Plugins.Script");
            var status = LoadedPlugins.Service<IApplicationStatusProvider>("Plugins.Script");

            var file = documents.GetDocument(new ApplicationInfo { ProcessName = "TextEdit", ProcessId = 11 });
            Assert.Equal(("ManicTime/Files", "notes.txt", "/Users/a/notes.txt", "notes.txt - TextEdit"),
                (file.DocumentType, file.DocumentGroupName, file.DocumentName, file.Title));
            // No private flag for this process, so the status is None.
            Assert.Equal(ApplicationStatus.None, status.GetApplicationStatus(new ActiveProcess(11, "TextEdit"), IntPtr.Zero));

            var web = documents.GetDocument(new ApplicationInfo { ProcessName = "Safari", ProcessId = 12 });
            Assert.Equal(("ManicTime/WebSites", "www.example.org", "https://www.example.org/page", "Example"),
                (web.DocumentType, web.DocumentGroupName, web.DocumentName, web.Title));
            Assert.Equal(ApplicationStatus.Private, status.GetApplicationStatus(new ActiveProcess(12, "Safari"), IntPtr.Zero));

            // This process gets no document, and its status falls back to None instead of an
            // error.
            Assert.Null(documents.GetDocument(new ApplicationInfo { ProcessName = "Broken", ProcessId = 13 }));
            Assert.Equal(ApplicationStatus.None, status.GetApplicationStatus(new ActiveProcess(13, "Broken"), IntPtr.Zero));
        }
    }
}
