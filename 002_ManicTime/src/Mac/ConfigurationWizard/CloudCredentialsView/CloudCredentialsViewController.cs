/*
 * A configuration-wizard step that signs the user in to the cloud service inside an embedded web
 * view. Each time the view is about to appear, AuthorizeAsync shows a loading page and runs a
 * login through the cloud client, with the browser callback loading each URL into the web view on
 * the main thread. A successful login stores tokens and the identity name and clicks the wizard's
 * Next button, while a cancelled task clicks Cancel. ConfirmAsync passes the stored data to the
 * configuration service. Each run owns a cancellation source that is cancelled when the view
 * disappears or a new run starts.
 */
using AppKit;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Logging;
using Foundation;
using ManicTime.Client.ConfigurationWizard.CloudCredentialsView;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.Licensing.Cloud;
using ManicTime.Client.Licensing.Cloud.CloudAuthentication;
using ManicTime.Client.Licensing.Cloud.Settings;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using System;
using System.Threading;
using System.Threading.Tasks;
using WebKit;

namespace ManicTime.Mac.ConfigurationWizard.CloudCredentialsView
{
    [Register("CloudCredentialsViewController")]
    public class CloudCredentialsViewController : NSViewController, ICloudCredentialsConfigurationView, IConfigurationViewCommandInvoker
    {
        public CloudCredentialsViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public CloudCredentialsViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        private readonly ConfigurationService _configurationService;
        private readonly CloudLicenseService _cloudLicenseService;
        private readonly CloudClient _cloudClient;
        public CloudCredentialsViewController(ConfigurationService configurationService, CloudLicenseService cloudLicenseService, CloudClient cloudClient)
            : base("CloudCredentialsView", NSBundle.MainBundle)
        {
            _configurationService = configurationService;
            _cloudLicenseService = cloudLicenseService;
            _cloudClient = cloudClient;

            Initialize();
        }

        void Initialize()
        {
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Every appearance starts a fresh run; ReserveListenerScope cancels any run still in
            // progress.
            cloudWebView.UIDelegate = new OpenTargetBlankUrlsWithDefaultBrowserDelegate(() => View.Window);
            InvokeCloudAuthorizationViewModel();
        }

        public override void ViewWillDisappear()
        {
            // A login waiting on this token returns null and leaves no authorization data. A run
            // blocked in the retry prompt instead ends as a cancelled task.
            _invocationCancellationTokenSource?.Cancel();
            base.ViewWillDisappear();
        }

        public new CloudCredentialsView View => (CloudCredentialsView)base.View;

        public Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            // Only the buttons and the action from the service are used; the view state is
            // discarded.
            var (viewState, buttons, action) = _configurationService.ConfigureCredentialsView(state);
            return Task.FromResult(ViewConfigurationResult.LoadWithConfiguration(buttons, action));
        }

        public async Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            // Throws when no login has completed, for example after a cancelled run left the data
            // null.
            if (_authorizationData == null)
                throw new InvalidOperationException();

            return await _configurationService.ConfirmCloudCredentialsViewAsync(state, _authorizationData, cancellationToken).ConfigureAwait(false);
        }

        public bool OverridesNextCommand => true;

        private Action<Action<NSButton>> _invokeNextCommand;
        private Action<Action<NSButton>> _invokeCancelCommand;
        private CloudAuthorizationData _authorizationData;

        /// <summary>
        /// Keeps the callbacks that hand this view the wizard's Next and Cancel buttons; they must
        /// be set before a run finishes, since its continuation calls them.
        /// </summary>
        public void SetInvokeCommands(Action<bool> setIsRefreshing, ref EventHandler onTaskCancel, Action<Action<NSButton>> invokeNextCommand, Action<Action<NSButton>> invokeCancelCommand)
        {
            _invokeNextCommand = invokeNextCommand;
            _invokeCancelCommand = invokeCancelCommand;
        }

        private void OnAuthorizationComplete(CloudAuthorizationData data)
        {
            // Null data from a cancelled login clears any earlier result and leaves the wizard
            // waiting. Otherwise Next is enabled and clicked programmatically.
            _authorizationData = data;

            if (data == null)
                return;

            _invokeNextCommand(button =>
            {
                button.Enabled = true;
                button.PerformClick(this);
            });
        }

        private void InvokeCloudAuthorizationViewModel()
        {
            var cloudLicense = _cloudLicenseService.GetLicense();

            // A cancelled task, such as a Cancel choice in the retry prompt, clicks the wizard's
            // Cancel button. Any other outcome reads task.Result, which rethrows if the task
            // faulted.
            AuthorizeAsync(cloudLicense).ContinueWith(task =>
            {
                if (task.IsCanceled)
                {
                    _invokeCancelCommand(button => button.PerformClick(this));
                    return;
                }

                OnAuthorizationComplete(task.Result);
            }).Forget();
        }

        public async Task<CloudAuthorizationData> AuthorizeAsync(CloudLicense existingCloudLicense)
        {
            // Yielding with ConfigureAwait(false) moves the rest of the method to a thread-pool
            // thread, so the blocking wait for the retry prompt does not hold the main thread that
            // must show it.
            await Task.Delay(1).ConfigureAwait(false);
            using (ReserveListenerScope(out var cancellationToken))
            {
                var loadingHtmlTemplate = OIDCAuthenticationHtmlResponseBuilder.BuildDefaultHtmlTemplate(
                    "Login to ManicTime",
                    "Connecting... please wait.");
                // Web view calls are marshalled to the main thread, here and in the browser's URL
                // callback.
                InvokeOnMainThread(() => cloudWebView.LoadHtmlString(new NSString(loadingHtmlTemplate), null));

                var browser = new OIDCAuthenticationBrowser(
                    url => InvokeOnMainThread(() => cloudWebView.LoadRequest(new NSUrlRequest(new NSUrl(url)))),
                    cancellationToken,
                    existingCloudLicense?.Email,
                    null);

                try
                {
                    var result = await _cloudClient.LoginAsync(
                            browser,
                            "http://localhost:4005",
                            cancellationToken)
                        .ConfigureAwait(false);

                    // Login failures come back as an error string. "UserCancel" maps to null, and
                    // any other error is thrown into the general handler below, which offers a
                    // retry.
                    if (result.IsError)
                    {
                        if (result.Error == "UserCancel")
                            return null;

                        throw new Exception($"Cloud Authorization failed with '{result.Error}'");
                    }

                    // A result without an authenticated identity is also treated as a failure and
                    // goes through the retry prompt.
                    var identity = result.User?.Identity;
                    if (identity == null)
                        throw new InvalidOperationException("User Identity is not set.");

                    if (!identity.IsAuthenticated)
                        throw new InvalidOperationException($"User Identity '{identity.Name}' is unauthenticated.");

                    return new CloudAuthorizationData(
                        result.AccessToken,
                        result.RefreshToken,
                        result.AccessTokenExpiration,
                        result.AuthenticationTime,
                        identity.Name);
                }
                catch (TaskCanceledException e) when (e.CancellationToken == cancellationToken)
                {
                    // Only cancellations carrying this run's own token map to null; cancellations
                    // raised with other tokens fall to the general handler and prompt for a retry.
                    return null;
                }
                catch (OperationCanceledException e) when (e.CancellationToken == cancellationToken)
                {
                    return null;
                }
                catch (Exception e)
                {
                    // Any other failure is logged and the user chooses between Cancel and Retry; a
                    // response of 0 counts as Cancel.
                    ApplicationLog.WriteError(e);

                    var isCancel = false;
                    var mre = new ManualResetEventSlim();
                    InvokeOnMainThread(() =>
                    {
                        WindowHelper.ShowConfirmBox(
                            View.Window,
                            "There was an error configuring your cloud subscription. Please login again.",
                            "Connection failed", response => { if (response == 0) isCancel = true; mre.Set(); }, new[] { "Cancel", "Retry" });
                    });

                    // Blocks this worker thread until a button is pressed. Cancelling the run's
                    // token throws here, which ends the task as cancelled and clicks the wizard's
                    // Cancel.
                    mre.Wait(cancellationToken);
                    if (isCancel)
                        throw new OperationCanceledException();

                    // Retry starts a whole new run, which cancels this run's source, reserves a
                    // new one and loads the login page again.
                    return await AuthorizeAsync(existingCloudLicense);
                }
                finally
                {
                    browser = null;
                }
            }
        }

        /// <summary>
        /// Cancels any earlier run's source, takes the sync lock and creates a fresh source whose
        /// token is returned. Disposing the result disposes and clears the source and releases the
        /// lock. Enter and Exit both run on the main thread because a Monitor lock must be released
        /// by the thread that took it.
        /// </summary>
        private IDisposable ReserveListenerScope(out CancellationToken cancellationToken)
        {
            if (_invocationCancellationTokenSource is { IsCancellationRequested: false })
            {
                _invocationCancellationTokenSource?.Cancel();
            }

            InvokeOnMainThread(() => Monitor.Enter(_invocationCancellationSyncRoot));

            _invocationCancellationTokenSource = new CancellationTokenSource();
            cancellationToken = _invocationCancellationTokenSource.Token;

            return new Disposable(() =>
            {
                _invocationCancellationTokenSource?.Dispose();
                _invocationCancellationTokenSource = null;
                InvokeOnMainThread(() => Monitor.Exit(_invocationCancellationSyncRoot));
            });
        }

        private CancellationTokenSource _invocationCancellationTokenSource;
        private readonly object _invocationCancellationSyncRoot = new object();

        [Outlet]
        private WKWebView cloudWebView { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (cloudWebView != null)
            {
                cloudWebView.Dispose();
                cloudWebView = null;
            }
        }
    }

    /// <summary>
    /// Handles web-view requests for a new window. When the navigation has no target frame, the URL
    /// opens in the default browser and the window from the callback is minimized. Null is returned
    /// every time, so no web view is created.
    /// </summary>
    internal class OpenTargetBlankUrlsWithDefaultBrowserDelegate : WKUIDelegate
    {
        private readonly Func<NSWindow> _getWindowInstance;

        public OpenTargetBlankUrlsWithDefaultBrowserDelegate(Func<NSWindow> getWindowInstance)
        {
            _getWindowInstance = getWindowInstance;
        }

        public override WKWebView CreateWebView(WKWebView webView, WKWebViewConfiguration configuration, WKNavigationAction navigationAction, WKWindowFeatures windowFeatures)
        {
            if (navigationAction.TargetFrame == null)
            {
                NSWorkspace.SharedWorkspace.OpenUrl(navigationAction.Request.Url);
                _getWindowInstance().Miniaturize(this);
            }

            return null;
        }
    }
}
