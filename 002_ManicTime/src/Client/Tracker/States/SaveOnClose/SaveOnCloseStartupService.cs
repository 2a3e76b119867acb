using System;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Tracker.EventTracking;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Tracker.States.SaveOnClose
{
    /// <summary>Saves the tracker's current state when the application closes: the open activities end then.</summary>
    public class SaveOnCloseStartupService : IStartupService
    {
        private readonly ActivityTracker _activityTracker;

        public SaveOnCloseStartupService(ActivityTracker activityTracker)
        {
            _activityTracker = activityTracker;
        }

        /// <summary>
        /// Nothing happens at start; this service only acts when the application stops.
        /// </summary>
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
            => Task.FromResult(StartupServiceStartResult.Success);

        public Task StopAsync(CancellationToken cancellationToken)
        {
            // Stopping the tracker at this moment ends the open activities, so they are saved up
            // to the close.
            _activityTracker.Stop(DateTimeOffset.Now);
            return Task.CompletedTask;
        }
    }
}
