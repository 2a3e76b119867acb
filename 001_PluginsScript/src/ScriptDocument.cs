using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Script
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.CacheNonDocumentResult,CallOrder = 2)]
    public class ScriptDocument: IDocumentRetreiver
    {
        public ScriptDocument(string assemblyDir)
        {
            // Loading runs in the constructor; a missing Scripts directory throws here and stops
            // this retriever from registering.
            ScriptDocumentProvider.LoadScripts(assemblyDir);
        }
        /// <summary>
        /// Returns null when no script matches the process or the script fails.
        /// </summary>
        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            return ScriptDocumentProvider.GetDocument(application);
        }
    }
}
