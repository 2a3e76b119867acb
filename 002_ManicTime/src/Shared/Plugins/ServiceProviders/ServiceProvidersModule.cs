using System;
using System.IO;
using Autofac;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace Oblatix.ManicTime.Shared.Plugins.ServiceProviders
{
    public class ServiceProvidersModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // One registry, shared by the loader and every plug-in.
            builder.RegisterType<ServiceRegistry>().SingleInstance();
            // Plug-in folders sit under Plugins in the application folder.
            builder.Register(c => new ServiceProviderService(c.Resolve<IObserver<PluginAssemblyLoaded>>(), c.Resolve<ServiceRegistry>(),
                Path.Combine(Paths.ApplicationDir, "Plugins"))).SingleInstance();
        }
    }
}
