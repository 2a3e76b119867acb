/*
 * Registers the Mac client's startup services with a startup service registry in one fluent chain.
 * Single services are added with Add, and groups through extension methods such as
 * AddStorageServices, AddClientLicenseServices and AddTrackerServices, whose members join the
 * chain at that point. The chain fixes the order of registration: DataDirInitializationService
 * comes first, while the services defined alongside, such as
 * EnsureTagTimelineRegistrationStartupService, LastSynchronizationService, CheckLicenseService and
 * CheckScreenshotPermissionsStartupService, sit at their listed positions.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Screenshots;
using Oblatix.ManicTime.Shared.Screenshots.Storage;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.TimeZoneClearCache;
using ManicTime.Client;
using ManicTime.Client.AppSettings;
using ManicTime.Client.Licensing;
using ManicTime.Client.Proxy;
using ManicTime.Client.ServerClientSettings;
using ManicTime.Client.Synchronization.Screenshots;
using ManicTime.Client.TagCombinations;
using ManicTime.Client.TagCombinations.ServerTagCombinations;
using ManicTime.Client.Tracker;
using ManicTime.Client.Tracker.Favicons;
using ManicTime.Client.Tracker.Mac;
using ManicTime.Client.Tracker.Mac.Migration;
using ManicTime.Client.Tracker.Screenshots.Capture;
using ManicTime.Mac.StartupServices;
using ManicTime.Mac.StartupServices.VersionCheck;

namespace ManicTime.Mac
{
    public static class MacClientStartupServiceRegistryExtensions
    {
        /// <summary>
        /// Returns the result of the last Add, so callers can keep chaining registrations onto it.
        /// </summary>
        public static IStartupServiceRegistry AddMacClientServices(this IStartupServiceRegistry startupServiceRegistry)
        {
            // Moving an entry changes its place in the registration order, relative both to the
            // single services and to the groups added by the extension methods.
            return startupServiceRegistry
              .Add<DataDirInitializationService>()
              .Add<Client.Tracker.Mac.PluginService>()
              .AddStorageServices()
              .Add<TrialStartupService>()
              .Add<LLStartupService>()
              .Add<PatchConflictingServerSettingsStartupService>()
              .Add<ProxyStartupService>()
              .Add<InitializeServerClientSettingsStartupService>()
              .Add<InitializeServerClientSettingsEtagCacheAndServiceStartupService>()
              .Add<EnsureTagTimelineRegistrationStartupService>()
              .AddClientLicenseServices()
              .AddInitializeTrackerTimelineServices()
              .AddSettingsUpgradeServices()
              .Add<ScreenshotStorageConfigurationService>()
              .Add<ScreenshotSynchronizationConfigurationService>()
              .Add<LastSynchronizationService>()
              .Add<AutoStartupService>()
              .Add<TimeZoneClearCacheStartupService>()
              .Add<ScreenshotCaptureStartupService>()
              .Add<ScreenshotStorageStartupService>()
              .Add<FaviconStartupService>()
              .AddClientServices(true, true)
              .AddTrackerServices(true)
              .Add<global::Plugins.Mac.MacTrackerStartupService>()
              .Add<CheckLicenseService>()
              .Add<ManicTime.Mac.StartupServices.VersionCheck.VersionCheckService>()
              .Add<CheckScreenshotPermissionsStartupService>()
              .Add<CheckAssistiveAccessService>()
              .Add<ServerTagCombinationListSynchronizationSchedulerStartupService>()
              .Add<TagCombinationListCacheStartupService>()
              .Add<AwayEndedStartupService>();
        }
    }
}
