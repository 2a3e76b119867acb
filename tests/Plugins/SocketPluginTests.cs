using System.Net.WebSockets;
using System.Text;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Tests.Plugins
{
    public class SocketPluginTests
    {
        [Fact]
        public async Task BrowserMessagesGiveDocumentAndStatusByProcessIdAndName()
        {
            var documents = LoadedPlugins.Service<IDocumentRetreiver>("Plugins.Socket");
            var status = LoadedPlugins.Service<IApplicationStatusProvider>("Plugins.Socket");
            using var client = await Connect();
            // Keyed by process id. It has no DocumentType, so it comes back as "Legacy" with the
            // URL as both group and name.
            await Send(client, """{"ProcessId":4321,"Url":"https://example.org/a","Title":"Page A","IsPrivate":true}""");
            // Keyed by process name only. The lookup below uses another name and id and still
            // finds it. IsPrivate is absent, so the status is Active.
            await Send(client, """{"ProcessName":"YandexBrowser","DocumentType":"About:blank","Url":"https://www.example.com/b","DocumentName":"Page B"}""");

            // Messages are handled asynchronously after the send, so the lookup is polled.
            var byId = await Eventually(() => documents.GetDocument(new ApplicationInfo { ProcessName = "browser", ProcessId = 4321 }));
            Assert.Equal(("Legacy", "https://example.org/a", "https://example.org/a", "Page A"),
                (byId.DocumentType, byId.DocumentGroupName, byId.DocumentName, byId.Title));
            Assert.Equal(ApplicationStatus.Private, status.GetApplicationStatus(new ActiveProcess(4321, "browser"), 0));

            var byName = await Eventually(() => documents.GetDocument(new ApplicationInfo { ProcessName = "yandex_browser_portable", ProcessId = 99 }));
            Assert.Equal(("About:blank", "www.example.com", "https://www.example.com/b", "Page B"),
                (byName.DocumentType, byName.DocumentGroupName, byName.DocumentName, byName.Title));
            Assert.Equal(ApplicationStatus.Active, status.GetApplicationStatus(new ActiveProcess(99, "yandex_browser_portable"), 0));
        }

        /// <summary>The plug-in listens once its timer finds the port free (it was busy at the load).</summary>
        private static async Task<ClientWebSocket> Connect()
        {
            // Up to 20 failed attempts 100 ms apart, about 2 s. The 21st failure is not caught and
            // fails the test.
            for (var i = 0; ; i++)
            {
                var client = new ClientWebSocket();
                try
                {
                    await client.ConnectAsync(new Uri("ws://127.0.0.1:23745/"), default);
                    return client;
                }
                catch (WebSocketException) when (i < 20)
                {
                    // A ClientWebSocket cannot connect again after a failed attempt, so every
                    // attempt uses a new one.
                    client.Dispose();
                    await Task.Delay(100);
                }
            }
        }

        private static Task Send(ClientWebSocket client, string json)
            => client.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, default);

        private static async Task<DocumentInfo> Eventually(Func<DocumentInfo> get)
        {
            // Up to 50 polls 100 ms apart, about 5 s. After that it returns whatever the last call
            // gives, possibly null.
            for (var i = 0; i < 50 && get() == null; i++)
                await Task.Delay(100);
            return get();
        }
    }
}
