using System;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;

namespace ManicTime.Client.ConfigurationWizard.CloudCredentialsView
{
    /// <summary>
    /// Adds no members; it only gives the cloud sign-in page's view its own type.
    /// </summary>
    public interface ICloudCredentialsConfigurationView : IConfigurationView
    {
    }

    /// <summary>What the cloud sign-in gave.</summary>
    public class CloudAuthorizationData
    {
        /// <summary>
        /// Values are kept as given, without checks; only AuthenticationTime may be null.
        /// </summary>
        public CloudAuthorizationData(string accessToken, string refreshToken, DateTimeOffset accessTokenExpiration, DateTimeOffset? authenticationTime, string userName)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            AccessTokenExpiration = accessTokenExpiration;
            AuthenticationTime = authenticationTime;
            UserName = userName;
        }

        public string AccessToken { get; }

        public string RefreshToken { get; }

        public DateTimeOffset AccessTokenExpiration { get; }

        public DateTimeOffset? AuthenticationTime { get; }

        public string UserName { get; }
    }
}
