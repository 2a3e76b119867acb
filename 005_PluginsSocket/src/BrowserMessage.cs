/*
 * Holds one browser report as parsed from JSON by the socket behavior. Every property is nullable,
 * so a field missing from the payload stays null. DocumentSocketServer caches the report by
 * ProcessId or ProcessName and fills in missing document values.
 */
using Newtonsoft.Json;

namespace Plugins.Socket;

[PublicAPI]
public class BrowserMessage
{
    private string? _processName;
    public string? ProcessName{get => _processName; set => _processName = value;}
    
    private int? _processId;
    public int? ProcessId{get => _processId;set => _processId = value;}

    private string? _title;
    public string? Title {get => _title;set => _title = value;}

    private bool? _isPrivate;
    public bool? IsPrivate{get => _isPrivate;set => _isPrivate = value;}

    private string? _url;
    public string? Url{get => _url;set => _url = value;}

    /// <summary>
    /// Null here marks an old-format message. ProcessSocketMessageOld then copies Title into
    /// DocumentName and sets the type to Legacy.
    /// </summary>
    private string? _documentType;
    public string? DocumentType{get => _documentType;set => _documentType = value;}

    private string? _document;
    public string? Document{get => _document;set => _document = value;}

    private string? _documentName;
    public string? DocumentName{get => _documentName;set => _documentName = value;}

    private string? _documentGroup;
    public string? DocumentGroup{get => _documentGroup;set => _documentGroup = value;}
}
