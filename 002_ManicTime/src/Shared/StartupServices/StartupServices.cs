using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.StartupServices
{
    public enum StartupServiceStartResult
    {
        Success,
        /// <summary>
        /// Ok is another name for Success: the same value, equal in comparisons and switches.
        /// </summary>
        Ok = Success,
        Failure
    }

    public interface IStartupService
    {
        Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

        Task StopAsync(CancellationToken cancellationToken);
    }

    public interface IStartupServiceRegistry
    {
        /// <summary>Services start in the order they are added.</summary>
        IStartupServiceRegistry Add<TService>() where TService : IStartupService;

        IReadOnlyList<Type> Services { get; }
    }

    public class StartupServiceRegistry : IStartupServiceRegistry
    {
        private readonly List<Type> _services = new List<Type>();

        public IStartupServiceRegistry Add<TService>() where TService : IStartupService
        {
            lock (_services)
            {
                // Adding a type twice keeps its first place, so the start order doesn't change.
                if (!_services.Contains(typeof(TService)))
                    _services.Add(typeof(TService));
            }
            return this;
        }

        public IReadOnlyList<Type> Services
        {
            get
            {
                // A copy, so callers may enumerate while others add.
                lock (_services)
                    return _services.ToArray();
            }
        }
    }
}
