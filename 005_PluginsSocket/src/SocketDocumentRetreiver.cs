/*
 * Answers the host's document queries from the socket caches. Creating it builds the
 * DocumentSocketServer that fills those caches, and the field keeps that instance referenced.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

[PublicAPI]
public class SocketDocumentRetreiver : IDocumentRetreiver
{
    private DocumentSocketServer documentSocketServer;

    public SocketDocumentRetreiver()
    {
        documentSocketServer = new DocumentSocketServer();
    }

    public DocumentInfo? GetDocument(ApplicationInfo application)
        => DocumentSocketServer.GetDocument(application.ProcessName, application.ProcessId);
}
