/*
 * A wizard step where the user picks where configuration comes from: cloud, server or local.
 * ConfigureAsync asks ConfigurationService for the step's preferences. It either skips the step
 * with a predetermined source or loads it with the service's buttons and response action. Once the
 * view appears, the three option buttons are enabled according to those preferences. Clicking one
 * records the source and, through the callback handed over in SetInvokeCommands, presses the
 * wizard's next button. ConfirmAsync then passes the recorded source back to the service, so
 * ConfigureAsync must run before the view is shown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;

namespace ManicTime.Mac.ConfigurationWizard.ConfigurationSourceView
{
    /// <summary>
    /// Configuration source view controller
    /// </summary>
    [Register("ConfigurationSourceViewController")]
    public class ConfigurationSourceViewController : NSViewController, IConfigurationSourceConfigurationView, IConfigurationViewCommandInvoker
    {
        /// <summary>
        /// Set only by the constructor that takes the service; controllers built from a handle or
        /// coder leave it null.
        /// </summary>
        private readonly ConfigurationService _configurationService;
        /// <summary>
        /// Stays null until an option is clicked or ConfigureAsync takes the skip path.
        /// </summary>
        private ConfigurationSource? _configurationSource;
        private ConfigurationSourceViewPreferences _preferences;
        /// <summary>
        /// Supplied by the wizard through SetInvokeCommands. It receives an action to apply to the
        /// wizard's next button.
        /// </summary>
        private Action<Action<NSButton>> _invokeNextCommand;

        /// <summary>Constructor</summary>
        public ConfigurationSourceViewController(IntPtr handle) : base(handle) => Initialize();

        /// <summary>Constructor</summary>
        [Export("initWithCoder:")]
        public ConfigurationSourceViewController(NSCoder coder) : base(coder) => Initialize();

        public ConfigurationSourceViewController(ConfigurationService configurationService) : base("ConfigurationSourceView", NSBundle.MainBundle)
        {
            _configurationService = configurationService;
            Initialize();
        }

        void Initialize()
        {
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Reads preferences stored by ConfigureAsync, which has to have run before the view
            // appears.
            btnCloudOption.Enabled = !_preferences.DisableCloudSourceOption;
            btnServerOption.Enabled = !_preferences.DisableServerSourceOption;
            btnLocalOption.Enabled = !_preferences.DisableLocalSourceOption;
            // Handlers are attached here and removed in ViewWillDisappear, so each showing has
            // exactly one subscription. Without the removal, a second appearance would run every
            // handler twice.
            btnCloudOption.Activated += BtnCloudOptionOnActivated;
            btnLocalOption.Activated += BtnLocalOptionOnActivated;
            btnServerOption.Activated += BtnServerOptionOnActivated;
        }

        public override void ViewWillDisappear()
        {
            base.ViewWillDisappear();
            btnCloudOption.Activated -= BtnCloudOptionOnActivated;
            btnLocalOption.Activated -= BtnLocalOptionOnActivated;
            btnServerOption.Activated -= BtnServerOptionOnActivated;
        }

        private void BtnCloudOptionOnActivated(object sender, EventArgs e)
        {
            OnSetConfigurationSource(ConfigurationSource.Cloud);
        }

        private void BtnLocalOptionOnActivated(object sender, EventArgs e)
        {
            OnSetConfigurationSource(ConfigurationSource.Local);
        }

        private void BtnServerOptionOnActivated(object sender, EventArgs e)
        {
            OnSetConfigurationSource(ConfigurationSource.Server);
        }

        private void OnSetConfigurationSource(ConfigurationSource configurationSource)
        {
            _configurationSource = configurationSource;
            // Choosing an option advances the wizard at once: the next button is enabled and
            // clicked on the user's behalf. If no callback was set, the click only records the
            // source.
            _invokeNextCommand?.Invoke(button =>
                                       {
                                           button.Enabled = true;
                                           button.PerformClick(this);
                                       });
        }

        /// <inheritdoc />
        public new ConfigurationSourceView View
        {
            get
            {
                // Hides the base property and casts the loaded view to its concrete type; it
                // throws if the view is of another type.
                return (ConfigurationSourceView)base.View;
            }
        }

        /// <inheritdoc />
        public Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            (ConfigurationState newState, ConfigurationButtons configurationButtons, ConfigurationResponseAction configurationResponseAction) = _configurationService.ConfigureConfigurationSourceView(state);

            _preferences = newState.ConfigurationSourceViewPreferences;

            // When skipping, the predetermined source stands in for a user choice, so ConfirmAsync
            // still has a value.
            if (_preferences.Skip)
            {
                _configurationSource = _preferences.PredeterminedConfigurationSource;

                return Task.FromResult(ViewConfigurationResult.Skip);
            }

            return Task.FromResult(ViewConfigurationResult.LoadWithConfiguration(configurationButtons, configurationResponseAction));
        }

        /// <inheritdoc />
        public Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            // Value throws InvalidOperationException if the step was neither skipped nor answered
            // by a click.
            return Task.FromResult(_configurationService.ConfirmConfigurationSourceView(state, _configurationSource.Value));
        }

        public void SetInvokeCommands(Action<bool> setIsRefreshing,
                                      ref EventHandler onTaskCancel,
                                      Action<Action<NSButton>> invokeNextCommand,
                                      Action<Action<NSButton>> invokeCancelCommand)
        {
            // Only the next-command callback is kept; the refresh, cancel-event and cancel-command
            // arguments are ignored.
            _invokeNextCommand = invokeNextCommand;
        }

        public bool OverridesNextCommand => true;

        [Outlet]
        private NSButton btnCloudOption { get; set; }

        [Outlet]
        private NSButton btnLocalOption { get; set; }

        [Outlet]
        private NSButton btnServerOption { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (btnCloudOption != null)
            {
                btnCloudOption.Dispose();
                btnCloudOption = null;
            }

            if (btnLocalOption != null)
            {
                btnLocalOption.Dispose();
                btnLocalOption = null;
            }

            if (btnServerOption != null)
            {
                btnServerOption.Dispose();
                btnServerOption = null;
            }
        }
    }
}
