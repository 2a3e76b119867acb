/*
 * Opens the configuration wizard window whenever a license-window event arrives, passing on the
 * event's configuration requirement, open reason and license status. StartAsync subscribes to the
 * license window publisher, and StopAsync disposes that subscription. An event is ignored when it
 * is null, when the wizard controller reports it is shutting down, or when the setting to show the
 * tray icon is off. An exception from showing the window is logged and then rethrown.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;
using ManicTime.Client.Licensing.LicenseWindowPublishing;
using ManicTime.Client.Settings;
using ManicTime.Mac.ConfigurationWizard;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Mac
{
    internal class CheckLicenseService : IStartupService
    {
        private readonly LicenseWindowPublisherService _licenseWindowPublisherService;
        private readonly ConfigurationWizardWindowController _configurationWizardWindowController;
        private readonly IGlobalAppSettingsSnapshot _snapshot;
        /// <summary>
        /// Set only by StartAsync; the null-conditional in StopAsync makes stopping harmless if
        /// StartAsync never ran.
        /// </summary>
        private IDisposable? _licenseWindowEventSubscription;

        public CheckLicenseService(LicenseWindowPublisherService licenseWindowPublisherService, ConfigurationWizardWindowController configurationWizardWindowController, IGlobalAppSettingsSnapshot snapshot)
        {
            _licenseWindowPublisherService = licenseWindowPublisherService;
            _configurationWizardWindowController = configurationWizardWindowController;
            _snapshot = snapshot;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            _licenseWindowEventSubscription = _licenseWindowPublisherService
              .Observe()
              .SafeSubscribe(OnLicenseWindowEvent);
            return Task.FromResult(StartupServiceStartResult.Ok);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _licenseWindowEventSubscription?.Dispose();
            return Task.FromResult(true);
        }

        private void OnLicenseWindowEvent(ShowLicenseWindowEvent obj)
        {

            // With the tray icon setting off, no license or configuration window is opened for any
            // event.
            if (obj is null || _configurationWizardWindowController.IsShuttingDown || !_snapshot.GetPrivacyAndNotificationsShowTrayIcon())
            {
                return;
            }
            try
            {
                _configurationWizardWindowController.ShowWindow(obj.RequireConfiguration, obj.OpenReason, obj.LicenseStatus);
            }
            catch (Exception exception)
            {
                ApplicationLog.WriteError(exception);
                // Rethrows after logging, so the failure still reaches whatever invoked this
                // handler.
                throw;
            }
        }
    }
}
