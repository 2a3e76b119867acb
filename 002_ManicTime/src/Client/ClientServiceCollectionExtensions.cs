using ManicTime.Client.Logging;
using ManicTime.Client.Synchronization.ServerClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Extensions.Logging;
using Oblatix.ManicTime.Shared.PublicServer;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client
{
    public static class ClientServiceCollectionExtensions
    {
        /// <summary>
        /// The client's services: ILogger&lt;T&gt; writes to the ApplicationLog (in the log file named logName once
        /// the settings are complete), and the public services' addresses follow the settings.
        /// </summary>
        public static IServiceCollection AddClient(this IServiceCollection services, GlobalAppSettings appSettings, string[] commandArgs, string logName)
        {
            ClientLoggingInitializer.LogName = logName;
            ServiceUrls.Initialize(appSettings);
            return services.AddLogging(builder => builder.AddProvider(new ApplicationLogLoggerProvider()));
        }

        /// <summary>
        /// The client's own start-up services, after the platform's: the synchronization with the server. The tag
        /// combination lists' services are the platform's to add.
        /// </summary>
        public static IStartupServiceRegistry AddClientServices(this IStartupServiceRegistry startupServiceRegistry, bool synchronization, bool tagCombinations)
            => synchronization ? startupServiceRegistry.Add<ServerSynchronizationScheduler>() : startupServiceRegistry;
    }
}
