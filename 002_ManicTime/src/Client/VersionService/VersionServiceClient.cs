using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.PublicServer;

namespace ManicTime.Client.VersionService
{
    /// <summary>Asks the public version service for the latest version of a product.</summary>
    public class VersionServiceClient
    {
        public Task<VersionDetails> GetLatestVersionNumberAsync(string product, string cultureName, bool includePrereleases, CancellationToken cancellationToken)
            => throw new NotImplementedException(Issues.Server);
    }
}
