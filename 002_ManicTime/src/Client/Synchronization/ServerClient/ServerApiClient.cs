using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.TagCombinations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.Servers;
using IHttpMessageHandlerFactory = Oblatix.ManicTime.Shared.Http.HttpRequestSending.IHttpMessageHandlerFactory;

namespace ManicTime.Client.Synchronization.ServerClient
{
    /// <summary>What the server says of itself.</summary>
    public class ServerInfo
    {
        public Version Version { get; set; }

        /// <summary>The server's licence key; null when the server holds no licence.</summary>
        public string LicenseKey { get; set; }
    }

    /// <summary>An activity as the server receives it: its group and group list by name.</summary>
    public class ServerActivity
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string GroupName { get; set; }

        /// <summary>On a tag timeline, the tag combination.</summary>
        public string GroupListName { get; set; }

        public DateTimeOffset Start { get; set; }

        public DateTimeOffset End { get; set; }

        /// <summary>On a tag timeline, the notes the user gave the tag.</summary>
        public string Notes { get; set; }
    }

    /// <summary>
    /// The sync server's API. Requests go through the platform's handler with the server's credentials; a status that
    /// is not a success throws (see HttpResponseMessageExtensions.EnsureSuccessAsync). This device is the server's
    /// environment <see cref="SettingsServer.Id"/>.
    /// </summary>
    public class ServerApiClient
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Converters = { new StringEnumConverter(), new VersionConverter() }
        };

        private readonly IHttpMessageHandlerFactory _httpMessageHandlerFactory;

        public ServerApiClient(IHttpMessageHandlerFactory httpMessageHandlerFactory)
        {
            _httpMessageHandlerFactory = httpMessageHandlerFactory;
        }

        public Task<ServerInfo> GetServerInfoAsync(string url, ServerCredentials credentials, CancellationToken cancellationToken)
            => SendAsync<ServerInfo>(HttpMethod.Get, url, credentials, "api/server", null, cancellationToken);

        /// <summary>The devices the server knows, for the wizard's device selection.</summary>
        public Task<DeviceEnvironment[]> GetEnvironmentsAsync(SettingsServer server, CancellationToken cancellationToken)
            => SendAsync<DeviceEnvironment[]>(HttpMethod.Get, server, "api/environments", null, cancellationToken);

        /// <summary>Publishes this device (a new one, or one the server knows, which it takes over) with its name and published timelines.</summary>
        public Task PublishDeviceAsync(SettingsServer server, string displayName, CancellationToken cancellationToken)
            => SendAsync<object>(HttpMethod.Put, server, $"api/environments/{server.Id}", new { displayName, timelines = server.Timelines }, cancellationToken);

        /// <summary>The timeline's activities as this device has them now; they replace what the server held.</summary>
        public Task SendTimelineAsync(SettingsServer server, string publishKey, string schemaName, IEnumerable<ServerActivity> activities, CancellationToken cancellationToken)
            => SendAsync<object>(HttpMethod.Put, server, $"api/environments/{server.Id}/timelines", new { publishKey, schemaName, activities }, cancellationToken);

        public Task<string[]> GetScreenshotNamesAsync(SettingsServer server, CancellationToken cancellationToken)
            => SendAsync<string[]>(HttpMethod.Get, server, $"api/environments/{server.Id}/screenshots", null, cancellationToken);

        public Task SendScreenshotAsync(SettingsServer server, string name, byte[] content, CancellationToken cancellationToken)
            => SendAsync<object>(HttpMethod.Put, server, $"api/environments/{server.Id}/screenshots/{Uri.EscapeDataString(name)}", new ByteArrayContent(content), cancellationToken);

        public Task<TagCombinationList[]> GetTagCombinationListsAsync(SettingsServer server, CancellationToken cancellationToken)
            => SendAsync<TagCombinationList[]>(HttpMethod.Get, server, "api/tagcombinationlists", null, cancellationToken);

        /// <summary>The client settings the server hands out and their ETag; null settings when they have not changed since the given ETag.</summary>
        public async Task<(JObject Settings, string ETag)> GetClientSettingsAsync(SettingsServer server, string etag, CancellationToken cancellationToken)
        {
            using var client = CreateClient(server.Url, server.Credentials);
            using var request = new HttpRequestMessage(HttpMethod.Get, "api/clientsettings");
            if (etag != null)
                request.Headers.IfNoneMatch.Add(EntityTagHeaderValue.Parse(etag));
            using var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.NotModified)
                return (null, etag);
            return (await response.ReadJsonAsync<JObject>(cancellationToken).ConfigureAwait(false), response.Headers.ETag?.ToString());
        }

        private Task<T> SendAsync<T>(HttpMethod method, SettingsServer server, string path, object body, CancellationToken cancellationToken)
            => SendAsync<T>(method, server.Url, server.Credentials, path, body, cancellationToken);

        private async Task<T> SendAsync<T>(HttpMethod method, string url, ServerCredentials credentials, string path, object body, CancellationToken cancellationToken)
        {
            using var client = CreateClient(url, credentials);
            using var request = new HttpRequestMessage(method, path)
            {
                Content = body as HttpContent ?? (body == null ? null : new StringContent(JsonConvert.SerializeObject(body, JsonSettings), Encoding.UTF8, "application/json"))
            };
            using var response = await client.SendAsync(request, cancellationToken).ConfigureAwait(false);
            return await response.ReadJsonAsync<T>(cancellationToken, JsonSettings).ConfigureAwait(false);
        }

        private HttpClient CreateClient(string url, ServerCredentials credentials)
            => new HttpClient(_httpMessageHandlerFactory.Create(credentials is PasswordServerCredentials password ? new NetworkCredential(password.UserName, password.Password) : null))
            {
                BaseAddress = new Uri(url.TrimEnd('/') + "/")
            };
    }
}
