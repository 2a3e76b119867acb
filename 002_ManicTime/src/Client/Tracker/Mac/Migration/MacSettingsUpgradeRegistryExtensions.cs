/*
 * Adds the settings upgrade startup services to the registry in a fixed sequence.
 */
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Synchronization;

namespace ManicTime.Client.Tracker.Mac.Migration
{
    public static class MacSettingsUpgradeRegistryExtensions
    {
        public static IStartupServiceRegistry AddSettingsUpgradeServices(this IStartupServiceRegistry startupServiceRegistry)
        {
            // The server settings migrator is added before the Mac-specific legacy name upgrade.
            return startupServiceRegistry.Add<SettingsServerMigratorStartupService>()
                .AddMacSettingsUpgradeServices();
        }

        private static IStartupServiceRegistry AddMacSettingsUpgradeServices(this IStartupServiceRegistry startupServiceRegistry)
        {
            return startupServiceRegistry.Add<LegacySettingNamesUpgradeService>();
        }
    }
}
