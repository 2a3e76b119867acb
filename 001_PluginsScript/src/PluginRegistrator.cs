using Oblatix.ManicTime.Shared.Plugins;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Script
{
    /// <summary>
    /// This class is instanciated by ManicTime Plugin manager (using dependency injection)
    /// </summary>
    [Plugin]
    public class PluginRegistrator
    {
        public PluginRegistrator(IServiceRegistry serviceRegistry, PluginContext pluginContext)
        {
            // Scripts are loaded once here, when the plugin manager builds this registrator, so
            // new script files need a restart to take effect.
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new ScriptDocument(pluginContext.AssemblyDir));
            serviceRegistry.RegisterInstance<IApplicationStatusProvider>(new ScriptStatusProvider());
        }
    }
}
