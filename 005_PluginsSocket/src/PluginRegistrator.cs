/*
 * Registers the plugin's two services with the host: a document retriever, whose construction
 * starts the socket server, and a status provider that reports private browsing.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Oblatix.ManicTime.Shared.Plugins;

namespace Plugins.Socket
{
    [Plugin]
    [PublicAPI]
    public class PluginRegistrator
    {
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(new SocketDocumentRetreiver());
            serviceRegistry.RegisterInstance<IApplicationStatusProvider>(new SocketStatusProvider());
        }
    }
}
