using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    /// <summary>Keeps what the plug-ins register, in the order they register it, for the host's services.</summary>
    public class ServiceRegistry : IServiceRegistry
    {
        private readonly List<(Type Type, object Instance)> _services = new List<(Type, object)>();

        public void RegisterInstance<T>(T instance)
        {
            lock (_services)
                _services.Add((typeof(T), instance));
        }

        public IEnumerable<T> GetServices<T>()
        {
            lock (_services)
                return _services.Where(s => s.Type == typeof(T)).Select(s => (T)s.Instance).ToArray();
        }
    }
}
