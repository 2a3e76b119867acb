/*
 * Controller for the wizard page where the user enters a server URL, username and password and
 * checks them against the server. ConfigureAsync asks ConfigurationService for the page's
 * preferences and buttons, and ViewWillAppear copies those preferences into the text fields. A
 * test runs when the Test button is clicked or when ConfirmAsync is called. Either way it reads
 * the fields on the main thread, validates them, calls TestServerConnection and updates the status
 * controls before and after. _cancellationTokenSource is non-null while a test runs, which blocks
 * a second button-started test and lets the Cancel button stop the current one. ConfirmAsync only
 * passes the tested server on to ConfigurationService when the test succeeds.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Logging;
using Foundation;
using AppKit;

using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.ServerCommunication.V3;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using ManicTime.Client.Tracker.Mac;

namespace ManicTime.Mac.ConfigurationWizard.ServerCredentialsView
{
    [Register("ServerCredentialsViewController")]
    public class ServerCredentialsViewController
        : NSViewController, IServerCredentialsConfigurationView
    {
        /// <summary>
        /// These three services are set only by the injecting constructor; the handle and coder
        /// constructors leave them null.
        /// </summary>
        readonly ConfigurationService _configurationService;
        readonly TestServerConnection _testServerConnection;
        readonly ErrorService _errorService;

        /// <summary>
        /// Set by ConfigureAsync and read by ViewWillAppear, so the configure step must come before
        /// the view appears.
        /// </summary>
        CredentialsViewPreferences _preferences;
        /// <summary>
        /// Holds the last failed test's exception so the Error button can show its details.
        /// </summary>
        Exception _lastException;
        /// <summary>
        /// Non-null only while a test is running; it acts as the busy flag and is the handle the
        /// Cancel button uses.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource;

        public ServerCredentialsViewController(nint handle)
            : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public ServerCredentialsViewController(NSCoder coder)
            : base(coder)
        {
            Initialize();
        }

        public ServerCredentialsViewController(ConfigurationService configurationService,
            TestServerConnection testServerConnection, ErrorService errorService)
            : base("ServerCredentialsView", NSBundle.MainBundle)
        {
            _configurationService = configurationService;
            _testServerConnection = testServerConnection;
            _errorService = errorService;
            Initialize();
        }

        void Initialize()
        {
        }

        /// <summary>
        /// Hides the base property with a typed cast, which throws if the loaded view is not a
        /// ServerCredentialsView.
        /// </summary>
        public new ServerCredentialsView View => (ServerCredentialsView)base.View;

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // Status controls stay hidden until the first test starts.
            btnTestConnectionCancel.Hidden = true;
            btnErrorDetails.Hidden = true;
            labelConnectionStatus.Hidden = true;

            // Handlers are added here and removed in ViewWillDisappear, so showing the page again
            // does not attach them twice.
            btnTestConnection.Activated += BtnTestConnectionOnActivated;
            btnTestConnectionCancel.Activated += BtnTestConnectionCancelOnActivated;
            btnErrorDetails.Activated += BtnErrorDetailsOnActivated;

            labelConnectionStatus.Selectable = false;

            tbServerUrl.StringValue = _preferences.Url;
            tbServerUrl.Enabled = !_preferences.DisableEditServer;

            // Tab order cycles URL, username, password, then back to URL.
            tbServerUrl.NextKeyView = tbServerUsername;
            tbServerUsername.NextKeyView = tbServerPassword;
            tbServerPassword.NextKeyView = tbServerUrl;

            tbServerUsername.StringValue = _preferences.Username;
            tbServerPassword.StringValue  = _preferences.Password;

            // One preference flag locks both credential fields together.
            tbServerUsername.Enabled = tbServerPassword.Enabled = !_preferences.DisableEditUser;
        }

        public override void ViewWillDisappear()
        {
            btnTestConnection.Activated -= BtnTestConnectionOnActivated;
            btnTestConnectionCancel.Activated -= BtnTestConnectionCancelOnActivated;
            btnErrorDetails.Activated -= BtnErrorDetailsOnActivated;

            base.ViewWillDisappear();
        }

        void BtnErrorDetailsOnActivated(object sender, EventArgs e)
        {
            if (_lastException != null)
            {
                _errorService.ShowError(_lastException, false);
            }
        }

        void BtnTestConnectionOnActivated(object sender, EventArgs e)
        {
            // Ignores the click while any test, including one started by ConfirmAsync, is still
            // running.
            if (_cancellationTokenSource != null)
            {
                return;
            }

            _cancellationTokenSource = new CancellationTokenSource();
            // DoTestConnectionAsync catches every exception, so the continuation always runs and
            // clears the busy flag once the test ends.
            TestConnectionOnUi(_cancellationTokenSource.Token)
                .ContinueWith(_ =>
                {
                    _cancellationTokenSource = null;
                })
                .Forget();
        }

        private void BtnTestConnectionCancelOnActivated(object sender, EventArgs e)
        {
            // This text is shown at once. The label changes to Cancelled only when the test later
            // ends with an OperationCanceledException.
            labelConnectionStatus.StringValue = "Cancelling...";
            ((NSButton)sender).Hidden = true;
            // Cancels the running test, button-started or run by ConfirmAsync.
            _cancellationTokenSource?.Cancel();
        }

        public Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            // The service returns the updated state, the page buttons and an action. Only the
            // preferences are kept, for ViewWillAppear.
            var (updatedState, buttons, action) = _configurationService.ConfigureCredentialsView(state);

            _preferences = updatedState.CredentialsViewPreferences;

            // There is no asynchronous work, so an already completed task is returned.
            return Task.FromResult(ViewConfigurationResult.LoadWithConfiguration(buttons, action));
        }

        public async Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            // A failed, empty or cancelled test gives null here, since DoTestConnectionAsync
            // catches every exception.
            // The page's Cancel button cancels this test too, through the linked source.
            using var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // Publishing the linked source lets the Cancel button stop this test and makes Test
            // button clicks be ignored meanwhile.
            _cancellationTokenSource = cancellationTokenSource;
            var settingsServer = await TestConnectionOnUi(cancellationTokenSource.Token).ConfigureAwait(false);
            // Cleared once the test returns. This always happens because the test itself never
            // throws.
            _cancellationTokenSource = null;
            if (settingsServer == null)
            {
                // Every failure is reported as cancellation of the caller's token, so a wrong
                // password also reaches the caller as a TaskCanceledException.
                throw new TaskCanceledException(null, null, cancellationToken);
            }

            // Only a successful test reaches here; the tested server is handed to the service
            // together with the state.
            return await _configurationService.ConfirmServerCredentialsViewAsync(state, settingsServer, cancellationToken).ConfigureAwait(false);
        }

        async Task<Client.Synchronization.SettingsServer> TestConnectionOnUi(CancellationToken cancellationToken)
        {
            // AppKit controls must be read on the main thread. InvokeOnMainThread waits for the
            // block, so the locals are filled before the test starts.
            string url = null, username = null, password = null;
            InvokeOnMainThread(() =>
            {
                url = tbServerUrl.StringValue;
                username = tbServerUsername.StringValue;
                password = tbServerPassword.StringValue;
            });

            return await DoTestConnectionAsync(url, username, password, cancellationToken).ConfigureAwait(false);
        }

        async Task<Client.Synchronization.SettingsServer> DoTestConnectionAsync(string url, string username, string password, CancellationToken cancellationToken)
        {
            // Both locals are captured by the UpdateStatus local functions, which pass their
            // current values to SetUpdateStatus.
            var isConnecting = true;
            Exception exception = null;

            try
            {
                void UpdateStatus() => SetUpdateStatus(isConnecting, exception);
                // Switches the page to the testing state before any validation or network call.
                InvokeOnMainThread(UpdateStatus);

                // Blank input is rejected by throwing, so the catch below turns it into the same
                // failure path as a server error.
                if (string.IsNullOrWhiteSpace(username))
                {
                    throw new ArgumentNullException("Username cannot be empty.");
                }
                if (string.IsNullOrWhiteSpace(password))
                {
                    throw new ArgumentNullException("Password cannot be empty.");
                }

                // Passes the minimum server version that ServerFeatures gives for the tag timeline
                // feature.
                return await _testServerConnection.TestAsync(url, username, password, ServerFeatures.GetMinServerVersionForFeature(ServerFeatures.ServerTagTimeline), cancellationToken).ConfigureAwait(true);
            }
            catch (Exception e)
            {
                // Every failure is logged and turned into a null result; the stored exception
                // tells SetUpdateStatus which message to show.
                ApplicationLog.WriteError(e);
                exception = e;
                return null;
            }
            finally
            {
                // Runs after the return value is set, whether the test succeeded or failed; a null
                // exception at this point means success.
                isConnecting = false;
                void UpdateStatus() => SetUpdateStatus(isConnecting, exception);

                InvokeOnMainThread(UpdateStatus);
            }
        }

        /// <summary>
        /// Runs on the main thread and has three outcomes: testing, failed and succeeded. Each one
        /// sets which of Test, Cancel and Error is visible.
        /// </summary>
        private void SetUpdateStatus(bool isConnecting, Exception exception)
        {
            labelConnectionStatus.Hidden = false;

            if (isConnecting)
            {
                btnTestConnectionCancel.Hidden = false;
                btnTestConnection.Hidden = true;
                btnErrorDetails.Hidden = true;

                labelConnectionStatus.StringValue = "Testing connection...";
                labelConnectionStatus.TextColor = NSColor.Orange;

                return;
            }

            if (exception != null)
            {
                // Saved before the message is chosen so the Error button can show the full
                // exception later.
                _lastException = exception;

                btnTestConnectionCancel.Hidden = true;
                btnTestConnection.Hidden = false;

                // This check comes first, so a cancelled test shows Cancelled rather than
                // Connection failed.
                if (exception is OperationCanceledException)
                {
                    labelConnectionStatus.StringValue = "Cancelled";
                }
                else if (exception is ArgumentNullException || exception is ManicTimeAuthenticationException || exception is System.Security.Authentication.AuthenticationException)
                {
                    // Blank username or password (ArgumentNullException) gets the same message as
                    // an authentication failure.
                    labelConnectionStatus.StringValue = "Incorrect credentials";
                }
                else if (exception is ServerVersionNotSupportedException)
                {
                    labelConnectionStatus.StringValue =
                        "Responding server is not ManicTime Server or it is an older version of ManicTime Server (v3.2 or older), which no longer works with this client.";
                }
                else
                {
                    labelConnectionStatus.StringValue = "Connection failed";
                }

                labelConnectionStatus.TextColor = NSColor.Red;

                // Builds a red, underlined title covering the whole word, range 0 to 5, for the
                // Error button.
                var errorTitle = new NSMutableAttributedString("Error");
                var range = new NSRange(0, errorTitle.Length);
                errorTitle.AddAttribute(NSStringAttributeKey.UnderlineStyle, NSNumber.FromInt32((int)NSUnderlineStyle.Single), range);
                errorTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.Red, range);
                btnErrorDetails.AttributedTitle = errorTitle;
                btnErrorDetails.Hidden = false;
            }
            else
            {
                // Success hides the Error button, so an earlier failure's exception can no longer
                // be opened.
                btnTestConnectionCancel.Hidden = true;
                btnTestConnection.Hidden = false;
                btnErrorDetails.Hidden = true;

                labelConnectionStatus.StringValue = "Connection successful";
                labelConnectionStatus.TextColor = NSColor.Green;
            }
        }

        /// <summary>
        /// Outlets are connected by name from the ServerCredentialsView interface file.
        /// </summary>
        [Outlet]
        NSButton btnErrorDetails { get; set; }

        [Outlet]
        NSButton btnTestConnection { get; set; }

        [Outlet]
        NSButton btnTestConnectionCancel { get; set; }

        [Outlet]
        NSTextField labelConnectionStatus { get; set; }

        [Outlet]
        NSSecureTextField tbServerPassword { get; set; }

        [Outlet]
        NSTextField tbServerUrl { get; set; }

        [Outlet]
        NSTextField tbServerUsername { get; set; }

        /// <summary>
        /// Disposes each connected outlet and sets it to null; the null checks mean a repeated call
        /// does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (btnErrorDetails != null)
            {
                btnErrorDetails.Dispose();
                btnErrorDetails = null;
            }

            if (btnTestConnection != null)
            {
                btnTestConnection.Dispose();
                btnTestConnection = null;
            }

            if (btnTestConnectionCancel != null)
            {
                btnTestConnectionCancel.Dispose();
                btnTestConnectionCancel = null;
            }

            if (labelConnectionStatus != null)
            {
                labelConnectionStatus.Dispose();
                labelConnectionStatus = null;
            }

            if (tbServerPassword != null)
            {
                tbServerPassword.Dispose();
                tbServerPassword = null;
            }

            if (tbServerUrl != null)
            {
                tbServerUrl.Dispose();
                tbServerUrl = null;
            }

            if (tbServerUsername != null)
            {
                tbServerUsername.Dispose();
                tbServerUsername = null;
            }
        }
    }
}
