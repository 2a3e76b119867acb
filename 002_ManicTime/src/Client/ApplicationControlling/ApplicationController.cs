using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.ApplicationControlling
{
    public interface IApplicationController
    {
        /// <summary>Raised once, when the controller has stopped the services, whatever asked it to exit.</summary>
        event EventHandler Exited;

        /// <summary>Starts the registered services in order; false as soon as one reports failure.</summary>
        Task<bool> RunAsync(string[] commandLineArguments);

        /// <summary>Stops the started services in reverse order, then raises Exited.</summary>
        Task ExitAsync();
    }

    /// <summary>
    /// Services start in registry order and stop in reverse. An exit can arrive while RunAsync is
    /// still starting them.
    /// </summary>
    public class ApplicationController : IApplicationController
    {
        private readonly IStartupServiceRegistry _registry;
        private readonly ILifetimeScope _scope;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly List<IStartupService> _started = new List<IStartupService>();
        private int _exiting;

        public ApplicationController(IStartupServiceRegistry registry, ILifetimeScope scope)
        {
            _registry = registry;
            _scope = scope;
        }

        public event EventHandler Exited;

        public async Task<bool> RunAsync(string[] commandLineArguments)
        {
            foreach (var type in _registry.Services)
            {
                if (_cancellation.IsCancellationRequested)
                    return false;

                var service = (IStartupService)_scope.Resolve(type);
                // The service is added before StartAsync, so one that fails or is still starting
                // gets stopped too. The lock covers ExitAsync copying the list at the same moment.
                lock (_started)
                    _started.Add(service);
                ApplicationLog.WriteInfo($"Starting {type.Name}");
                var result = await service.StartAsync(_cancellation.Token);
                if (result == StartupServiceStartResult.Failure)
                {
                    ApplicationLog.WriteError($"{type.Name} failed to start.");
                    return false;
                }
            }
            ApplicationLog.WriteInfo("Application started.");
            return true;
        }

        public async Task ExitAsync()
        {
            // Only the first call stops the services and raises Exited. Later calls return at
            // once, before that stopping has ended.
            if (Interlocked.Exchange(ref _exiting, 1) == 1)
                return;

            // Cancelling first makes RunAsync stop before the next service and gives the running
            // StartAsync a cancelled token.
            _cancellation.Cancel();
            IStartupService[] started;
            lock (_started)
                started = _started.ToArray();
            for (var i = started.Length - 1; i >= 0; i--)
            {
                try
                {
                    // This gets a fresh token because _cancellation is already cancelled. A
                    // service that throws is logged, so the rest still stop.
                    await started[i].StopAsync(CancellationToken.None);
                }
                catch (Exception ex)
                {
                    ApplicationLog.WriteError(ex);
                }
            }
            ApplicationLog.WriteInfo("Application stopped.");
            Exited?.Invoke(this, EventArgs.Empty);
        }
    }
}
