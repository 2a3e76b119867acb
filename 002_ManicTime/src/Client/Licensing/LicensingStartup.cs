using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Licensing
{
    public class LicensingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<LicenseReader>().As<ILR>();
            builder.RegisterType<LicenseUpdater>().As<ILU>();
            builder.RegisterType<ObservableLicenseStatus>().As<IObservableLicenseStatus>().SingleInstance();
        }
    }

    public static class LicensingStartupServiceRegistryExtensions
    {
        /// <summary>The place of the licence status services in the start, after the server settings; none is written yet.</summary>
        public static IStartupServiceRegistry AddClientLicenseServices(this IStartupServiceRegistry startupServiceRegistry)
            => startupServiceRegistry;
    }

    /// <summary>Starts the trial the first time it is chosen and keeps its days counted.</summary>
    public class TrialStartupService : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            ApplicationLog.WriteInfo($"{nameof(TrialStartupService)}: not implemented yet");
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    /// <summary>Looks for a legacy licence file (never decoded).</summary>
    public class LLStartupService : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            ApplicationLog.WriteInfo($"{nameof(LLStartupService)}: not implemented yet");
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
