using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.PublicServer;

namespace ManicTime.Client.VersionService
{
    /// <summary>Asks the public version service for the latest version of a product.</summary>
    public class VersionServiceClient
    {
        private readonly IHttpClientFactory _httpClientFactory;

        public VersionServiceClient(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public async Task<VersionDetails> GetLatestVersionNumberAsync(string product, string cultureName, bool includePrereleases, CancellationToken cancellationToken)
        {
            // The factory's client is disposed after this one request.
            using var client = _httpClientFactory.CreateClient();
            // Product and culture are escaped; the flag goes in as "True" or "False", the way a
            // bool formats.
            var url = $"{ServiceUrls.VersionService}?product={Uri.EscapeDataString(product)}&culture={Uri.EscapeDataString(cultureName)}&prereleases={includePrereleases}";
            using var response = await client.GetAsync(url, cancellationToken).ConfigureAwait(false);
            return await response.ReadJsonAsync<VersionDetails>(cancellationToken).ConfigureAwait(false);
        }
    }
}
