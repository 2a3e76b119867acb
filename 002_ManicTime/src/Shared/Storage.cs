using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Reporting.ActivityReport;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Timelines;

namespace Oblatix.ManicTime.Shared
{
    /// <summary>The services of the local store.</summary>
    public class StorageModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<TimelineService>().As<ITimelineService>().SingleInstance();
            builder.RegisterType<ActivityReportDatabase>().As<IActivityReportDatabase>().SingleInstance();
        }
    }

    /// <summary>Prepares the local store of the provider named by DefaultProviderName.</summary>
    public class StorageConfigurationStartupService : IStartupService
    {
        public static string DefaultProviderName { get; set; }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            ApplicationLog.WriteInfo($"{nameof(StorageConfigurationStartupService)}: not implemented yet");
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    public static class StorageStartupServiceRegistryExtensions
    {
        public static IStartupServiceRegistry AddStorageServices(this IStartupServiceRegistry registry)
            => registry.Add<StorageConfigurationStartupService>();
    }
}
