using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.ServerCommunication.V3;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Synchronization.ServerClient;
using Newtonsoft.Json;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.Servers;

namespace ManicTime.Client.ServerCommunication
{
    /// <summary>The server refused the user name and password.</summary>
    public class ManicTimeAuthenticationException : Exception
    {
        public ManicTimeAuthenticationException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>A user name and password that the server checks (Basic authentication).</summary>
    public class PasswordServerCredentials : ServerCredentials
    {
        public PasswordServerCredentials(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }

        public string Password { get; }
    }

    /// <summary>The server features the client needs, and the server version that brought each.</summary>
    public static class ServerFeatures
    {
        public const string ServerTagTimeline = "ServerTagTimeline";

        private static readonly Dictionary<string, Version> MinServerVersions = new Dictionary<string, Version>
        {
            [ServerTagTimeline] = new Version(4, 0)
        };

        public static Version GetMinServerVersionForFeature(string feature) => MinServerVersions[feature];
    }

    /// <summary>Checks a server address and credentials; gives the server settings to save.</summary>
    public class TestServerConnection
    {
        private readonly ServerApiClient _serverApiClient;

        public TestServerConnection(ServerApiClient serverApiClient)
        {
            _serverApiClient = serverApiClient;
        }

        /// <summary>
        /// The settings hold a new device id (<see cref="SettingsServer.Id"/>) and no published timeline yet.
        /// </summary>
        /// <exception cref="ManicTimeAuthenticationException">The server refused the credentials.</exception>
        /// <exception cref="ServerVersionNotSupportedException">The answer is not a server's, or the server is older than minServerVersion.</exception>
        public async Task<SettingsServer> TestAsync(string url, string username, string password, Version minServerVersion, CancellationToken cancellationToken)
        {
            var credentials = new PasswordServerCredentials(username, password);
            ServerInfo info;
            try
            {
                info = await _serverApiClient.GetServerInfoAsync(url, credentials, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpStatusCodeException e) when (e.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new ManicTimeAuthenticationException("The server refused the user name and password.", e);
            }
            catch (Exception e) when (e is JsonException || e is HttpStatusCodeException { StatusCode: HttpStatusCode.NotFound })
            {
                throw new ServerVersionNotSupportedException($"{url} does not answer as a server this client can talk to: {e.Message}");
            }
            if (info?.Version == null || info.Version < minServerVersion)
                throw new ServerVersionNotSupportedException($"The server's version {info?.Version} is older than {minServerVersion}.");
            return new SettingsServer(Guid.NewGuid(), url, credentials, Array.Empty<SettingsServerTimeline>(), false);
        }
    }

    /// <summary>Told the authentication types a server offered when it last answered 401; nothing asks for them here.</summary>
    public class ServerUnauthorizedAuthenticationTypesCache
    {
        public void UpdateAuthenticationTypes(IReadOnlyList<string> authenticationTypes)
        {
        }
    }
}
