/*
 * Controls the configuration wizard's final page. ConfigureAsync asks ConfigurationService for the
 * finish-page state. A license error shows a message box on the main thread and cancels the step.
 * A Skip preference skips the page, and otherwise the page loads with the buttons and response
 * action the service returned. ViewWillAppear fills the result label, and ConfirmAsync passes the
 * state through unchanged because this page collects no input.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.FinishConfigurationView;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using ManicTime.Mac.ConfigurationWizard;
using ManicTime.Mac.ConfigurationWizard.LocalLicenseView;

namespace ManicTime.Mac.ConfigurationWizard.FinishConfigurationView
{
    [Register("FinishConfigurationViewController")]
    public partial class FinishConfigurationViewController :
        NSViewController,
        IFinishConfigurationView
    {
        /// <summary>
        /// Set only by the constructor that takes the service; the handle and coder constructors
        /// leave it null.
        /// </summary>
        private readonly ConfigurationService _configurationService;

        public FinishConfigurationViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public FinishConfigurationViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Loads the nib named FinishConfigurationView from the main bundle.
        /// </summary>
        public FinishConfigurationViewController(ConfigurationService configurationService) :
            base("FinishConfigurationView", NSBundle.MainBundle)
        {
            _configurationService = configurationService;

            Initialize();
        }

        private void Initialize()
        {
        }
        
        /// <summary>
        /// Hides the base View with a typed cast, which throws InvalidCastException if the loaded
        /// view is of another class.
        /// </summary>
        public new FinishConfigurationView View => (FinishConfigurationView)base.View;

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            labelConfigurationResult.StringValue = "ManicTime configuration has successfully completed";
        }

        public async Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) lets the rest of the method continue off the main thread, so
            // any UI work below is marshalled with InvokeOnMainThread.
            var (configurationState, configurationButtons, configurationResponseAction) =
                await _configurationService.ConfigureFinishConfigurationViewAsync(state, cancellationToken).ConfigureAwait(false);

            // The license error is checked before Skip, so an error is reported even when the page
            // would otherwise be skipped.
            if(configurationState.FinishViewPreferences.LicenseError != null)
            {
                var errorMessage = configurationState.FinishViewPreferences.LicenseError.Value.GetLicenseErrorText();
                InvokeOnMainThread(() =>
                {
                    WindowHelper.ShowMessageBox("Invalid license", errorMessage);
                });
                // Throwing TaskCanceledException with the error text and the caller's token
                // cancels this step instead of loading the page.
                throw new TaskCanceledException(errorMessage, null, cancellationToken);
            }
            if(configurationState.FinishViewPreferences.Skip)
            {
                return ViewConfigurationResult.Skip;
            }

            return ViewConfigurationResult.LoadWithConfiguration(configurationButtons, configurationResponseAction);
        }

        /// <summary>
        /// The incoming state is returned as an already completed task.
        /// </summary>
        public Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            return Task.FromResult(state);
        }
    }
}
