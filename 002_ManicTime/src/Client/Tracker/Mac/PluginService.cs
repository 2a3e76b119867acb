/*
 * Registers plugin assemblies with the Objective-C runtime as they load, and on start loads the
 * tracker service providers from every plugin. The subscription is made in the constructor, so
 * assemblies announced after construction, including those loaded by StartAsync, are registered.
 */
using System;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders;
using Oblatix.ManicTime.Shared.StartupServices;
using ObjCRuntime;

namespace ManicTime.Client.Tracker.Mac
{
    public class PluginService : IStartupService
    {
        private readonly ServiceProviderService _serviceProviderService;

        public PluginService(ServiceProviderService serviceProviderService,
            IObservable<PluginAssemblyLoaded> pluginAssemblyLoadedObservable)
        {
            // The subscription handle is not stored, so it stays active for the life of the
            // observable.
            pluginAssemblyLoadedObservable.Subscribe(loaded =>
            {
                try
                {
                    // This lets Objective-C types declared in the plugin assembly be used by the
                    // native runtime; the log line is written only after a successful
                    // registration.
                    Runtime.RegisterAssembly(loaded.Assembly);
                    ApplicationLog.WriteInfo($"Registering assembly: {loaded.Assembly.FullName}");
                }
                catch (Exception exception)
                {
                    // The exception is caught inside the handler, so one failing assembly is
                    // logged without ending the subscription for the plugins after it.
                    ApplicationLog.WriteError(exception);
                }
            });

            _serviceProviderService = serviceProviderService;
        }


        public System.Threading.Tasks.Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            // The predicate accepts every plugin descriptor; only the Tracker service type narrows
            // what gets loaded.
            _serviceProviderService.LoadAndRegisterServiceProviders(pluginDescriptor => true, ServiceTypes.Tracker);
            return System.Threading.Tasks.Task.FromResult(StartupServiceStartResult.Success);
        }

        public System.Threading.Tasks.Task StopAsync(CancellationToken cancellationToken)
        {
            return System.Threading.Tasks.Task.FromResult(true);
        }
    }
}
