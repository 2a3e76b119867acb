/*
 * Moves the legacy boolean "tracking.showAwayView" setting to its newer equivalent when the app
 * starts. The old key is deleted and the new value is set in a single commit, so later starts find
 * nothing left to migrate.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Settings;

namespace ManicTime.Client.Tracker.Mac.Migration
{
    public class LegacySettingNamesUpgradeService : IStartupService
    {
        private readonly GlobalAppSettings _appSettings;

        public LegacySettingNamesUpgradeService(GlobalAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            await UpgradeAsync(cancellationToken).ConfigureAwait(false);
            return StartupServiceStartResult.Success;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }

        private async Task UpgradeAsync(CancellationToken cancellationToken)
        {
            var currentSnapshot = _appSettings.GetSnapshot();

            // A nullable read tells an absent key (null) apart from a stored false, so only
            // installs that actually hold the old setting are migrated.
            var oldShowAwayView = currentSnapshot.Get<bool?>("tracking.showAwayView");
            if (oldShowAwayView != null )
            {
                using (var newSettingsUpdater = await _appSettings.GetUpdaterAsync(cancellationToken))
                {
                    newSettingsUpdater.Delete("tracking.showAwayView");
                    // The old value carries over unchanged, so true stays true and false stays
                    // false.
                    newSettingsUpdater.SetPrivacyAndNotificationsComingFromAwayNotification(oldShowAwayView.Value);
                    await newSettingsUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }
}
