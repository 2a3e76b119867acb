/*
 * Runs a daily check for new application versions once the license is valid. StartAsync subscribes
 * to license status changes, and each change calls EnsureVersionCheck. That method starts the
 * background loop at most once per instance, guarded by a flag under a lock that nothing resets.
 * The loop checks only while the automatic version check setting is on, and it logs and swallows
 * check failures. It waits a day between checks and ends when the setting is off or StopAsync
 * cancels the shared token.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.UpdateChecking;
using ManicTime.Client.Licensing;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Mac.StartupServices.VersionCheck;

internal class VersionCheckService : IStartupService
{
    private GlobalAppSettings _globalAppSettings;
    private VersionChecker _versionChecker;
    private readonly IObservableLicenseStatus _observableLicenseStatus;
    private readonly object _syncLock = new();

    private bool _versionCheckTimerEnabled;
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    private IDisposable _licenseChangedSubscription;

    public VersionCheckService(GlobalAppSettings globalAppSettings, VersionChecker versionChecker, IObservableLicenseStatus observableLicenseStatus)
    {
        _versionChecker = versionChecker;
        _observableLicenseStatus = observableLicenseStatus;
        _globalAppSettings = globalAppSettings;
    }

    public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
    {
        _licenseChangedSubscription = _observableLicenseStatus.Observe().SafeSubscribe(OnLicenseStatusChanged);
        return Task.FromResult(StartupServiceStartResult.Ok);
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _cancellationTokenSource.Cancel();
        // Needs StartAsync to have run, since the subscription is only assigned there.
        _licenseChangedSubscription.Dispose();
        return Task.FromResult(true);
    }

    private void OnLicenseStatusChanged(LicenseStatus licenseStatus)
    {
        EnsureVersionCheck();
    }

    private void EnsureVersionCheck()
    {
        // Reads the current status, not the passed value, so a change that leaves the license
        // invalid starts nothing.
        if (!_observableLicenseStatus.LicenseStatus.IsValid())
        {
            return;
        }

        lock (_syncLock)
        {
            if (_versionCheckTimerEnabled)
            {
                return;
            }
            // Set under the lock so concurrent status changes cannot start two loops. Since it is
            // never cleared, a loop that stopped because the setting was off is not started again.
            _versionCheckTimerEnabled = true;
        }

        // Task.Run moves the first check off the notifying thread, and the loop's task is not
        // awaited here.
        Task.Run(StartVersionCheckLoop);
        return;
        void StartVersionCheckLoop()
        {
            CheckForNewVersion(_cancellationTokenSource.Token).Forget();
        }
    }

    private async Task CheckForNewVersion(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        while (true)
        {
            try
            {
                // The setting is read again before each check, so turning it off ends the loop at
                // the next pass.
                if (_globalAppSettings.GetSnapshot().Get<bool>("automaticVersionCheck.enabled"))
                {
                    await _versionChecker.CheckForNewVersionAsync(cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    break;
                }
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError(e);
            }
            // A cancelled token ends the delay early by throwing, which stops the loop.
            await Task.Delay(TimeSpan.FromDays(1), cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
        }
    }
}
