using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Proxy
{
    /// <summary>
    /// The client's requests go through the system's proxy (HttpClient.DefaultProxy, which every handler uses when
    /// it names no proxy of its own); this lets them sign in to a proxy that asks, as the user.
    /// </summary>
    public class ProxyStartupService : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            HttpClient.DefaultProxy.Credentials = CredentialCache.DefaultCredentials;
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
