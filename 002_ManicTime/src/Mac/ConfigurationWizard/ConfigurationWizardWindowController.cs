/*
 * Opens the configuration wizard window at most once at a time and tells an observer when it
 * closes. ShowWindow builds the shell view controller through the supplied factory on the
 * synchronization context, wires the close handlers and brings the window to the front. While a
 * window exists, a later call only restores it if minimized. About a second after opening, a pool
 * task returns to the context to show a license warning for some statuses. WindowOnWillClose
 * clears the shared reference under the same lock, so the next ShowWindow builds a new window.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration;
using ConfigurationState = ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.LicenseWindowPublishing;

namespace ManicTime.Mac.ConfigurationWizard
{
  public class ConfigurationWizardWindowController
  {
    private readonly SynchronizationContext _synchronizationContext;
    private readonly Func<ConfigurationWizardShellViewController> _createConfigurationWizardShellViewController;
    private readonly IObserver<LicenseWindowClosedEvent> _licenseWindowClosedEventObserver;
    private ConfigurationWizardShellViewController _wizardWindow;
    /// <summary>
    /// Guards _wizardWindow so the check-and-create in ShowWindow and the clearing in
    /// WindowOnWillClose do not interleave.
    /// </summary>
    private readonly object _licenseWindowModificationLock = new object();

    /// <summary>
    /// Set through the callback handed to the shell's OnDeleteEvent when the user tries to close
    /// the window.
    /// </summary>
    public bool IsShuttingDown { get; private set; }

    public ConfigurationWizardWindowController(SynchronizationContext synchronizationContext, Func<ConfigurationWizardShellViewController> createConfigurationWizardShellViewController, IObserver<LicenseWindowClosedEvent> licenseWindowClosedEventObserver)
    {
      _synchronizationContext = synchronizationContext;
      _createConfigurationWizardShellViewController = createConfigurationWizardShellViewController;
      _licenseWindowClosedEventObserver = licenseWindowClosedEventObserver;
    }

    public void ShowWindow(ConfigurationState.ConfigurationMode mode, ConfigurationState.ConfigurationOpenReason openReason = ConfigurationState.ConfigurationOpenReason.User, LicenseStatus status = LicenseStatus.Ok, NSObject sender = null)
    {
      lock (_licenseWindowModificationLock)
      {
        if (_wizardWindow == null)
        {
          // Send runs the creation synchronously on the captured context, so the window exists
          // before the lock is released.
          _synchronizationContext.Send(_ =>
          {
            _wizardWindow = _createConfigurationWizardShellViewController();
            _wizardWindow.Initialize(mode, openReason);
            // AppKit asks this delegate before closing; returning false keeps the window open.
            _wizardWindow.Window.WindowShouldClose = WindowShouldClose;
            _wizardWindow.Window.WillClose += WindowOnWillClose;

            WindowHelper.OpenTopWindow(_wizardWindow, sender);

            // The license warning waits one second on a pool thread and is then marshalled back to
            // the context to be shown on the open window.
            Task.Run(async () =>
            {
              await Task.Delay(1000);
              _synchronizationContext.Send(_ =>
              {
                // If the window has closed or is no longer loaded after the delay, the warning is
                // dropped.
                if (_wizardWindow == null || !_wizardWindow.IsWindowLoaded)
                {
                  return;
                }

                // Only the four expired or invalid-credential statuses show a message; the listed
                // statuses do nothing and any other value throws.
                switch (status)
                {
                  case LicenseStatus.ProfessionalVersionExpired:
                    WindowHelper.ShowConfirmBox(_wizardWindow.Window, "Invalid license", "Your license for free professional version upgrades has expired. Please renew your license.", (_) => { }, "Ok");
                    break;
                  case LicenseStatus.CloudSubscriptionExpired:
                    WindowHelper.ShowConfirmBox(_wizardWindow.Window, "Invalid license", "Your cloud subscription has expired.", (_) => { }, "Ok");
                    break;
                  case LicenseStatus.InvalidCloudCredentials:
                    WindowHelper.ShowConfirmBox(_wizardWindow.Window, "Invalid license", "Invalid cloud credentials. Please login again.", (_) => { }, "Ok");
                    break;
                  case LicenseStatus.InvalidRemoteServerCredentials:
                    WindowHelper.ShowConfirmBox(_wizardWindow.Window, "Invalid license", "Invalid server credentials. Please login again.", (_) => { }, "Ok");
                    break;
                  case LicenseStatus.Ok:
                  case LicenseStatus.Unlicensed:
                  case LicenseStatus.Editable:
                  case LicenseStatus.Undefined:
                  case LicenseStatus.NoLocalServer:
                  case LicenseStatus.ActAlreadyUsed:
                  case LicenseStatus.InvalidAct:
                    //nothing todo here
                    break;
                  default:
                    throw new ArgumentOutOfRangeException(nameof(status), status, null);
                }
              }, null);
            });


          }, null);
        }
        else if (_wizardWindow.Window.IsMiniaturized)
        {
          // An existing window is not recreated; if it is not minimized the call has no visible
          // effect.
          _wizardWindow.Window.Deminiaturize(_wizardWindow.Window);
        }
      }
    }

    private bool WindowShouldClose(NSObject sender)
    {
      // The shell gets a setter for IsShuttingDown, and its return value decides whether AppKit
      // closes the window.
      return _wizardWindow.OnDeleteEvent(x => IsShuttingDown = x);
    }

    private void WindowOnWillClose(object sender, EventArgs eventArgs)
    {
      lock (_licenseWindowModificationLock)
      {
        // Unsubscribing stops this handler from running again for this window; nulling the field
        // lets ShowWindow build a new one and makes the delayed warning skip itself.
        _wizardWindow.Window.WillClose -= WindowOnWillClose;
        _wizardWindow = null;

        _licenseWindowClosedEventObserver.OnNext(new LicenseWindowClosedEvent());
      }
    }
  }
}
