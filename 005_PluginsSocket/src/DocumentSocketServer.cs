/*
 * Runs a local WebSocket server that collects browser reports and answers tracker queries from two
 * static caches of those reports. The constructor creates the caches with a two-minute lifetime.
 * It then calls Start at once and again every 250 ms until the server binds the port, and after
 * that Start returns early. GetDocument and IsPrivate both look up a message by process id first
 * and by process name second. GetDocument then turns the message into a DocumentInfo, rewriting an
 * old-format message before it retries.
 */
using System.Diagnostics;
using System.Timers;
using Oblatix.ManicTime.Shared;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

// ReSharper disable InvertIf

namespace Plugins.Socket;

[PublicAPI]
public class DocumentSocketServer
{
    /// <summary>
    /// Maps the variant process names of one browser onto the single name its messages are cached
    /// under.
    /// </summary>
    public static Dictionary<string, string> _mapProcessNames = new()
    {
        {"YandexBrowser", "YandexBrowser"},
        {"YandexBrowser_PWA", "YandexBrowser"},
        {"YandexBrowser_portable", "YandexBrowser"},
        {"yandex_browser_portable", "YandexBrowser"}
    };

    /// <summary>
    /// Кэш информации о документах в окнах, ключом в кэше является идентификатор процесса
    /// </summary>
    public static LruCache<int?, BrowserMessage> DocumentCacheById { get; private set; }

    /// <summary>
    /// Кэш информации о документах в окнах, ключом в кэше является имя процесса
    /// </summary>
    public static LruCache<string, BrowserMessage> DocumentCacheByProcessName { get; private set; }

    private int _portNumber;
    private WebSocketServer? _server;

    public DocumentSocketServer()
    {
        var cacheLifetime = TimeSpan.FromMinutes(2);
        DocumentCacheById = new LruCache<int?, BrowserMessage>(null, cacheLifetime, null, null, null, false);
        DocumentCacheByProcessName = new LruCache<string, BrowserMessage>(null, cacheLifetime, null, null, null, false);
        
        _portNumber = 23745;

        var timer = new System.Timers.Timer(250);
        timer.AutoReset = true;
        timer.Elapsed += (_, _) => Start();
        timer.Start();
        Start();
    }

    public static DocumentInfo? GetDocument(string? processName, int? processId)
    {
        var message = GetMessage(processName, processId);

        return message is null ? null : ProcessSocketMessage(message);
    }

    private static DocumentInfo? ProcessSocketMessage(BrowserMessage message)
    {
        // Old-format messages lack DocumentType. The legacy path fills it in and recurses, and the
        // recursion ends after one step because the type is then set.
        if (message.DocumentType == null)
            return ProcessSocketMessageOld(message);

        var documentType = message.DocumentType;
        var document = message.Document ?? GetDocument(message.Url, documentType);
        if (document == null)
            return null;

        var documentGroup = message.DocumentGroup ?? GetDocumentGroup(document, documentType);
        return new DocumentInfo
        {
            DocumentGroupName = documentGroup,
            DocumentName = document,
            DocumentType = documentType,
            Title = message.DocumentName,
        };
    }

    private static DocumentInfo? ProcessSocketMessageOld(BrowserMessage message)
    {
        message.DocumentName = message.Title;
        message.DocumentType = "Legacy";
        return ProcessSocketMessage(message);
    }

    public static bool IsPrivate(string? processName, int? processId)
    {
        var message = GetMessage(processName, processId);

        if (message is not null)
        {
            return message.IsPrivate ?? false;
        }

        return false;
    }

    private static BrowserMessage? GetMessage(string? processName, int? processId)
    {
        // A match by id takes precedence over any match by name.
        var message = DocumentCacheById.GetValueOrDefault(processId);
        if (message is not null)
            return message;

        // When the name is a known alias, only the mapped name is looked up, never the raw one.
        var mappedProcessName = _mapProcessNames.GetValueOrDefault(processName ?? "");
        if (mappedProcessName is not null)
            return DocumentCacheByProcessName.GetValueOrDefault(mappedProcessName);

        return DocumentCacheByProcessName.GetValueOrDefault(processName ?? "");
    }

    static string? GetDocument(string? url, string? documentType)
    {
        if (documentType != "About:blank")
            return url;

        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
            return uri.ToString();

        return null;
    }

    static string? GetDocumentGroup(string document, string? documentType)
    {
        if (documentType == "About:blank")
        {
            if (Uri.TryCreate(document, UriKind.Absolute, out var uri))
                return uri.Host;
            return null;
        }

        // Example: the document a%20b yields the group "a b".
        if (documentType == "About:%")
            return Uri.UnescapeDataString(document);

        return document;
    }

    private void Start()
    {
        if (_server is not null)
            return;

        var webSocketServer = new WebSocketServer("ws://127.0.0.1:" + _portNumber);
        // Writes each library log entry, serialized as a JSON string, to the debug output.
        webSocketServer.Log.Output = delegate(LogData data, string? _)
        {
            Debug.WriteLine(JsonConvert.SerializeObject(data.ToString()));
        };
        webSocketServer.AddWebSocketService<DocumentExtension>("/");
        try
        {
            webSocketServer.Start();
        }
        catch (InvalidOperationException)
        {
            // The port is busy: the timer tries again.
            return;
        }
        // This is assigned only after Start succeeds, so a failed bind leaves it null and the next
        // timer tick builds a new server.
        _server = webSocketServer;
    }
}
