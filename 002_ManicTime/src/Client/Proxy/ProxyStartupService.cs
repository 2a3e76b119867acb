using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Proxy
{
    /// <summary>Applies the proxy settings to the client's requests.</summary>
    public class ProxyStartupService : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            ApplicationLog.WriteInfo($"{nameof(ProxyStartupService)}: not implemented yet");
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
