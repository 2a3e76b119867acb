/*
 * Parses each message received on the server's root path as a BrowserMessage and stores it in one
 * of the two static caches of DocumentSocketServer, where the tracker later reads it.
 */
using Oblatix.ManicTime.Shared;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

// ReSharper disable InvertIf

namespace Plugins.Socket;

[PublicAPI]
public class DocumentExtension : WebSocketBehavior
{
    public DocumentExtension()
    {
        IgnoreExtensions = true;
    }

    protected override void OnMessage(MessageEventArgs e)
    {
        var message = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);

        if (message is null) return;

        // A message without a process id is filed under its process name, or under an empty string
        // when that is missing too.
        if (message.ProcessId is null)
        {
            DocumentSocketServer.DocumentCacheByProcessName
                .Add(message.ProcessName ?? "", message);
            return;
        }

        DocumentSocketServer.DocumentCacheById
            [message.ProcessId] = message;
    }
    protected override void OnOpen()
    {
    }
    protected override void OnClose(CloseEventArgs e)
    {
    }
    protected override void OnError(ErrorEventArgs e)
    {
    }
}
