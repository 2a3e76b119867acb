/*
 * Registers one document retriever with the plugin's service registry when the plugin is built,
 * and provides a status provider that reports every window as moving.
 */
using Oblatix.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Accesibility
{
    [Plugin]
    public class PluginRegistrator
    {
        public PluginRegistrator(IServiceRegistry serviceRegistry)
        {
            serviceRegistry.RegisterInstance<IDocumentRetreiver>(DocumentRetreiver.Instance);
        }
    }
    public class ScriptStatusProvider : IApplicationStatusProvider
    {
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle)
        {
            // Ignores both the process and the window handle, so every call gets the same answer.
            return ApplicationStatus.Moving;
        }
    }
}
