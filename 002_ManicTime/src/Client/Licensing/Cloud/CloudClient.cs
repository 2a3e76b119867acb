using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using ManicTime.Client.Licensing.Cloud.Settings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.PublicServer;

namespace ManicTime.Client.Licensing.Cloud
{
    public class CloudLicensingModule : Module
    {
    }

    /// <summary>Signs the user in to the cloud service (OpenID Connect, the public server as the authority) through the given browser.</summary>
    public class CloudClient
    {
        public Task<LoginResult> LoginAsync(IBrowser browser, string redirectUri, CancellationToken cancellationToken)
            => new OidcClient(new OidcClientOptions
            {
                Authority = ServiceUrls.Authority,
                ClientId = "mac-tracker",
                Scope = "openid profile email offline_access",
                RedirectUri = redirectUri,
                Browser = browser,
                LoadProfile = false
            }).LoginAsync(new LoginRequest(), cancellationToken);
    }

    /// <summary>The public licence service: it issues cloud licences (to a signed-in user) and server licences.</summary>
    public class LicenseServiceClient
    {
        private readonly IHttpClientFactory _httpClientFactory;

        public LicenseServiceClient(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// The licence's web token (License.LicenseData), or null when the service refuses the licence.
        /// </summary>
        /// <param name="token">Cloud: the sign-in's access token; server licence: the server's licence key.</param>
        public async Task<string> GetLicenseDataAsync(LicenseType licenseType, string token, CancellationToken cancellationToken)
        {
            using var client = _httpClientFactory.CreateClient();
            var body = JsonConvert.SerializeObject(new { licenseType = licenseType.ToString(), token });
            using var response = await client.PostAsync(ServiceUrls.LicenseService, new StringContent(body, Encoding.UTF8, "application/json"), cancellationToken).ConfigureAwait(false);
            if (response.StatusCode == HttpStatusCode.Forbidden)
                return null;
            return (string)(await response.ReadJsonAsync<JObject>(cancellationToken).ConfigureAwait(false))["licenseData"];
        }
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
