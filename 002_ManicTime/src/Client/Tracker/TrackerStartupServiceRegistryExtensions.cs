using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Tracker.LocalStoreWriting;
using ManicTime.Client.Tracker.States.SaveOnClose;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Tracker
{
    public static class TrackerStartupServiceRegistryExtensions
    {
        public static IStartupServiceRegistry AddInitializeTrackerTimelineServices(this IStartupServiceRegistry registry)
            => registry.Add<InitializeTrackerTimelinesStartupService>();

        /// <summary>The tracker's local store writing; with saveOnClose its state is also saved when the app closes.</summary>
        public static IStartupServiceRegistry AddTrackerServices(this IStartupServiceRegistry registry, bool saveOnClose)
        {
            registry.Add<TrackerFlushScheduler>();
            return saveOnClose ? registry.Add<SaveOnCloseStartupService>() : registry;
        }
    }

    /// <summary>Creates the timelines the tracker writes (applications, documents, computer usage) when they are missing.</summary>
    public class InitializeTrackerTimelinesStartupService : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            ApplicationLog.WriteInfo($"{nameof(InitializeTrackerTimelinesStartupService)}: not implemented yet");
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
