using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using ManicTime.Client.Licensing.Cloud.Settings;
using Newtonsoft.Json.Linq;

namespace ManicTime.Client.Licensing.Cloud
{
    public class CloudLicensingModule : Module
    {
    }

    /// <summary>Signs the user in to the cloud service (OpenID Connect) through the given browser.</summary>
    public class CloudClient
    {
        public Task<LoginResult> LoginAsync(IBrowser browser, string redirectUri, CancellationToken cancellationToken)
            => throw new NotImplementedException(Issues.Server);
    }

    /// <summary>Reads the claims of a cloud licence's web token (a JWT); the signature is the service's business.</summary>
    public static class CloudLicenseWebTokenReader
    {
        public static CloudLicense Read(string licenseData)
        {
            var payload = licenseData.Split('.')[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            var claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
            return new CloudLicense { Email = (string)claims["email"] };
        }
    }
}
