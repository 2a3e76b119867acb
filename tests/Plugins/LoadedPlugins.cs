using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Ioc;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace Tests.Plugins
{
    /// <summary>The plug-ins of the test output's Plugins folder, loaded once (as the app does) through the container's loader.</summary>
    public static class LoadedPlugins
    {
        private static readonly Lazy<ServiceRegistry> Loaded = new Lazy<ServiceRegistry>(Load);

        public static List<string> Published { get; } = new List<string>();

        public static ServiceRegistry Registry => Loaded.Value;

        public static T Service<T>(string plugin) => Registry.GetServices<T>().Single(s => s.GetType().Assembly.GetName().Name == plugin);

        private static ServiceRegistry Load()
        {
            var configuration = new ContainerConfiguration();
            configuration.RegisterAssembly(typeof(SharedModule).Assembly);
            var locator = configuration.Configure();
            locator.GetInstance<IObservable<PluginAssemblyLoaded>>().Subscribe(loaded => Published.Add(loaded.Assembly.GetName().Name));
            // The socket plug-in's port is busy while the plug-ins load: the plug-in listens once it is free.
            var busy = new TcpListener(IPAddress.Loopback, 23745);
            busy.Start();
            locator.GetInstance<ServiceProviderService>().LoadAndRegisterServiceProviders(_ => true, ServiceTypes.Tracker);
            busy.Stop();
            return locator.GetInstance<ServiceRegistry>();
        }
    }

    public class PluginLoaderTests
    {
        [Fact]
        public void LoadsEveryPluginFolderPastABrokenOne()
        {
            _ = LoadedPlugins.Registry;
            Assert.Equal(new[] { "Plugins.Script", "Plugins.Socket", "websocket-sharp" }, LoadedPlugins.Published.Order());
        }
    }
}
