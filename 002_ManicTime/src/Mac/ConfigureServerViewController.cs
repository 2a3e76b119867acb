/*
 * Controller for the prompt shown when no server is configured. Its button opens the configuration
 * wizard in full mode, then closes the popup through the callback given to Initialize.
 */
using AppKit;
using Foundation;
using System.CodeDom.Compiler;
using ManicTime.Mac.ConfigurationWizard;

namespace ManicTime.Mac;

[Register ("ConfigureServerViewController")]
public partial class ConfigureServerViewController 
    : NSViewController
{
    private readonly ConfigurationWizardWindowController _configurationWizardWindowController;
    private Action<NSObject> _closePopupWindow;

    public ConfigureServerViewController (IntPtr handle)
        : base (handle)
    {
    }

    [Export ("initWithCoder:")]
    public ConfigureServerViewController (NSCoder coder)
        : base (coder)
    {
    }

    /// <summary>
    /// Loads the ConfigureServerView nib from the main bundle. The other two constructors leave the
    /// wizard controller unset, so only this one gives a working click handler.
    /// </summary>
    public ConfigureServerViewController(ConfigurationWizardWindowController configurationWizardWindowController)
        : base("ConfigureServerView", NSBundle.MainBundle)
    {
        _configurationWizardWindowController = configurationWizardWindowController;
    }

    public void Initialize(Action<NSObject> closePopupWindow)
    {
        _closePopupWindow = closePopupWindow; 
    }

    public new ConfigureServerView View => (ConfigureServerView) base.View;

    /// <summary>
    /// Initialize must have run first, because the close callback is invoked right after the wizard
    /// is shown.
    /// </summary>
    partial void OnConfigureServerClick(NSObject obj)
    {
        _configurationWizardWindowController.ShowWindow(ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState.ConfigurationMode.Full, Client.ConfigurationWizard.Configuration.ConfigurationState.ConfigurationOpenReason.ByUser, ManicTime.Client.Licensing.LicenseStatus.Unlicensed, obj);
        _closePopupWindow(obj);
    }
}
