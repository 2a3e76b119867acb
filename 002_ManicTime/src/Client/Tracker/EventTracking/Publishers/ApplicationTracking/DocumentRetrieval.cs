using System;

namespace ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking
{
    /// <summary>A plug-in service that tells which document the front application shows.</summary>
    public interface IDocumentRetreiver
    {
        /// <summary>Null when the application shows no document this retriever knows.</summary>
        DocumentInfo GetDocument(ApplicationInfo application);
    }

    public class DocumentInfo
    {
        public string DocumentType { get; set; }

        public string DocumentGroupName { get; set; }

        /// <summary>The document itself: a file path or a URL.</summary>
        public string DocumentName { get; set; }

        public string Title { get; set; }
    }

    /// <summary>The front application, as the tracker describes it to the document retrievers.</summary>
    public class ApplicationInfo
    {
        public string ProcessName { get; set; }

        public int ProcessId { get; set; }
    }

    public enum DocumentCacheOption
    {
        /// <summary>Nothing is cached: the retriever is asked every time.</summary>
        None,
        /// <summary>A "no document" answer is cached as well, so the retriever is not asked again for that window.</summary>
        CacheNonDocumentResult
    }

    /// <summary>How the tracker uses a retriever: retrievers are asked in CallOrder until one gives a document.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentRetreiverAttribute : Attribute
    {
        public DocumentCacheOption DocumentCacheOption { get; set; }

        public int CallOrder { get; set; }
    }
}
