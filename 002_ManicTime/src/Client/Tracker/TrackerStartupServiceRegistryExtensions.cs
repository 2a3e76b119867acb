using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Tracker.LocalStoreWriting;
using ManicTime.Client.Tracker.States.SaveOnClose;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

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
            // Add returns the registry, so both branches keep the call chainable.
            return saveOnClose ? registry.Add<SaveOnCloseStartupService>() : registry;
        }
    }

    /// <summary>Creates the timelines the tracker and the away window write (tags, applications, documents, computer usage) when they are missing.</summary>
    public class InitializeTrackerTimelinesStartupService : IStartupService
    {
        private readonly TimelineService _timelineService;

        public InitializeTrackerTimelinesStartupService(TimelineService timelineService)
        {
            _timelineService = timelineService;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            // Existing timelines are matched by schema type name only.
            var existing = (await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false)).Select(t => t.Schema.Type.Name).ToList();
            // Only schemas with no timeline of the same type name are added, so running this at
            // every start creates each timeline once.
            foreach (var schema in ChangeLogSchemas.All.Where(s => !existing.Contains(s.Type.Name)))
                await _timelineService.AddTimelineAsync(schema, cancellationToken).ConfigureAwait(false);
            return StartupServiceStartResult.Success;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
