using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Synchronization;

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

    /// <summary>The server features the client needs, and the server version that brought each.</summary>
    public static class ServerFeatures
    {
        public const string ServerTagTimeline = "ServerTagTimeline";

        public static Version GetMinServerVersionForFeature(string feature) => throw new NotImplementedException(Issues.Server);
    }

    /// <summary>Checks a server address and credentials; gives the server settings to save.</summary>
    public class TestServerConnection
    {
        public Task<SettingsServer> TestAsync(string url, string username, string password, Version minServerVersion, CancellationToken cancellationToken)
            => throw new NotImplementedException(Issues.Server);
    }

    /// <summary>The authentication types a server offered when it last answered 401, for the wizard.</summary>
    public class ServerUnauthorizedAuthenticationTypesCache
    {
        public IReadOnlyList<string> AuthenticationTypes { get; private set; } = Array.Empty<string>();

        public void UpdateAuthenticationTypes(IReadOnlyList<string> authenticationTypes) => AuthenticationTypes = authenticationTypes;
    }
}
