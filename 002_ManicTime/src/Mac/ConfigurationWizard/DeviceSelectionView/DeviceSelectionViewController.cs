/*
 * A wizard step where this machine is published to the server, either as a new device or in place
 * of an existing device chosen from a table. ConfigureAsync fetches preferences from
 * ConfigurationService and reacts to any prompt they request. It either shows an error and
 * cancels, or asks for a Yes/No takeover confirmation and then reruns itself with the answer.
 * ViewWillAppear builds the device table through TableSetup from the preferences' environments.
 * The radio buttons enable or dim that table, and table selections update the chosen environment
 * id. ConfirmAsync sends the choice to the service and may ask a second confirmation before
 * repeating. Dialogs run on the main thread while the calling thread blocks on a
 * ManualResetEventSlim until the user answers.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreFoundation;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;

namespace ManicTime.Mac.ConfigurationWizard.DeviceSelectionView
{
    /// <summary>
    /// Device selection view controller
    /// </summary>
    [Register("DeviceSelectionViewController")]
    public class DeviceSelectionViewController : NSViewController, IDeviceSelectionConfigurationView
    {
        /// <summary>
        /// The parent window for the Yes/No confirmation sheets.
        /// </summary>
        private readonly NSWindow _ownerWindow;
        private readonly ConfigurationService _configurationService;
        private DeviceSelectionViewPreferences _preferences;
        /// <summary>
        /// Set true when the user answers Yes to the already-published prompt. It is passed to the
        /// service on the next ConfigureAsync call and cleared right after.
        /// </summary>
        private bool _acknowledgeTakeoverPrompt;
        /// <summary>
        /// Set true when the user accepts the takeover prompt in ConfirmAsync. It is passed on
        /// every later confirm and is never cleared in this class.
        /// </summary>
        private bool _acknowledgeTakeoverOnConfirmPrompt;

        private TableSetup _tableSetup;
        /// <summary>
        /// Null until the table reports a selection, and null again when no row is selected.
        /// </summary>
        private string _selectedEnvironmentId;

        /// <summary>Constructor</summary>
        public DeviceSelectionViewController(IntPtr handle) : base(handle) => Initialize();

        /// <summary>Constructor</summary>
        [Export("initWithCoder:")]
        public DeviceSelectionViewController(NSCoder coder) : base(coder) => Initialize();

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();
            // Both tag-merge warnings share one visibility, driven by a single preference.
            labelTagMergeExistingDevice.Hidden = labelTagMergeNewDevice.Hidden = !_preferences.ShowTagMergeWarning;
            // Both radio buttons get the same action selector, which is how AppKit groups sibling
            // radio buttons so that turning one on turns the other off.
            rbPublishAsNewDevice.Action = new ObjCRuntime.Selector("rbg");
            rbPublishAsNewDevice.Activated += RbPublishAsNewDeviceOnActivated;
            rbPublishAsExistingDevice.Action = new ObjCRuntime.Selector("rbg");
            rbPublishAsExistingDevice.Activated += RbPublishAsExistingDeviceOnActivated;

            // One row per environment. For example, an environment last updated at 14:05 UTC shows
            // that time converted to the local zone in the culture's full date/short time pattern.
            TableViewItem[] tableViewItems = _preferences.Environments.Select(environment => new TableViewItem(environment.EnvironmentId, environment.DisplayName, FormatLastUpdateTime(environment.LastUpdateTime))).ToArray();

            CoreGraphics.CGRect frame = deviceListContentView.Bounds;
            _tableSetup = new TableSetup();
            // The handler is attached before SetupTableView because setup reports the initially
            // selected row. Subscribing later would miss it, leaving the id null until a click.
            _tableSetup.ItemSelected += TableSetupOnItemSelected;
            NSView tableView = _tableSetup.SetupTableView(frame, tableViewItems);
            deviceListContentView.AddSubview(tableView);

            // New device is the default, so the table starts disabled to match.
            rbPublishAsNewDevice.State = NSCellStateValue.On;
            _tableSetup.SetEnabled(false);
        }

        private void RbPublishAsNewDeviceOnActivated(object sender, EventArgs e)
        {
            // Dims the table but keeps _selectedEnvironmentId; ConfirmAsync ignores it while new
            // device is on.
            _tableSetup.SetEnabled(false);
        }

        private void RbPublishAsExistingDeviceOnActivated(object sender, EventArgs e)
        {
            _tableSetup.SetEnabled(true);
        }

        public override void ViewWillDisappear()
        {
            // Only the table selection handler is detached here.
            _tableSetup.ItemSelected -= TableSetupOnItemSelected;
            base.ViewWillDisappear();
        }

        private void TableSetupOnItemSelected(object sender, TableViewItem item)
        {
            // A null item, meaning no row is selected, clears the stored id.
            _selectedEnvironmentId = item?.EnvironmentId;
        }

        /// <summary>Constructor</summary>
        public DeviceSelectionViewController(NSWindow ownerWindow, ConfigurationService configurationService) : base("DeviceSelectionView", NSBundle.MainBundle)
        {
            _ownerWindow = ownerWindow;
            _configurationService = configurationService;
            Initialize();
        }

        void Initialize()
        {
        }

        /// <inheritdoc />
        public new DeviceSelectionView View
        {
            get
            {
                return (DeviceSelectionView)base.View;
            }
        }

        /// <inheritdoc />
        public async Task<ViewConfigurationResult> ConfigureAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            string errorMessage;

            (ConfigurationState newState, ConfigurationButtons configurationButtons, ConfigurationResponseAction configurationResponseAction) = await _configurationService.ConfigureDeviceSelectionViewAsync(_acknowledgeTakeoverPrompt, state, cancellationToken).ConfigureAwait(false);

            _preferences = newState.DeviceSelectionViewPreferences;
            // Cleared at once, so one acknowledgement applies to one repeated request only.
            _acknowledgeTakeoverPrompt = false;

            // With no prompt requested, the method falls through to the skip/load decision.
            if (_preferences.ShowPrompt.HasValue)
            {
                switch (_preferences.ShowPrompt.Value)
                {
                    case DeviceSelectionDialogPrompt.PublishAsNewDevice_DeviceAlreadyKnown:
                    case DeviceSelectionDialogPrompt.PublishAsExistingDevice_DeviceAlreadyKnown:
                        // Both already-known cases show a message and abandon the step.
                        errorMessage =
                            "Server already knows this device. Please go to server, Administration, Connected devices and delete it. Then try again.";
                        // InvokeOnMainThread waits until the message call returns before the
                        // exception is thrown. The TaskCanceledException carries the token, so the
                        // wizard sees a cancellation rather than a fault.
                        InvokeOnMainThread(() => { WindowHelper.ShowMessageBox("Select device", errorMessage); });
                        throw new TaskCanceledException(errorMessage, null, cancellationToken);

                    case DeviceSelectionDialogPrompt.PublishAsExistingDevice_DeviceAlreadyPublished:
                        errorMessage =
                            "This device is already published on the server.\nIf you continue, all data from the device on the server will replace the data on this machine. Would you like to continue?";
                        ManualResetEventSlim mre = new ManualResetEventSlim(false);
                        // Result 0 is the first button, "Yes". Any other answer leaves the flag
                        // false, and the step is cancelled below.
                        Action<int> onResult = delegate(int result)
                        {
                            if (result == 0)
                                    _acknowledgeTakeoverPrompt = true;
                            mre.Set();
                        };

                        // The dialog is queued to the main thread, and its callback sets the
                        // event. That is why this method must not be running on the main thread
                        // when it reaches the wait. Cancelling the token ends the wait with an
                        // OperationCanceledException.
                        BeginInvokeOnMainThread(() => { WindowHelper.ShowConfirmBox(_ownerWindow, "Select device", errorMessage, onResult, new[] {"Yes", "No"}); });
                        mre.Wait(cancellationToken);
                        if (!_acknowledgeTakeoverPrompt)
                            throw new TaskCanceledException(errorMessage, null, cancellationToken);
                        // Trace: the first call passes false and gets the already-published
                        // prompt. The user picks Yes, and the flag becomes true. This call then
                        // passes true to the service with the same original state, and the flag is
                        // reset to false after the service returns.
                        return await ConfigureAsync(state, cancellationToken).ConfigureAwait(false);

                    default:
                        // Any other prompt value is treated as unsupported.
                        throw new ArgumentOutOfRangeException();
                }
            }

            return _preferences.Skip
                ? ViewConfigurationResult.Skip
                : ViewConfigurationResult.LoadWithConfiguration(configurationButtons, configurationResponseAction);
        }

        /// <inheritdoc />
        public async Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
        {
            // The environment id is null when the step was skipped or new device is chosen. Only
            // an existing-device publish sends the selected row's id, which may itself be null if
            // no row was selected.
            string environmentId = _preferences.Skip || PublishAsNewDevice ? null : _selectedEnvironmentId;
            ConfigurationState newState = _configurationService.ConfirmDeviceSelectionView(state, _acknowledgeTakeoverOnConfirmPrompt, environmentId, _preferences);
            // The service decides whether a second, takeover confirmation is needed, given the
            // current acknowledgement flag.
            if (newState.DeviceSelectionViewPreferences.ShowTakeoverPromptOnConfirm)
            {
                string promptMessage = "Your tracked data will be deleted and replaced with the data from the selected device.\nThe selected device will no longer be able to send data to the server, so use this option only if selected device will no longer be active.";
                ManualResetEventSlim mre = new ManualResetEventSlim(false);
                Action<int> onResult = delegate(int result)
                                       {
                                           if (result == 0)
                                                   _acknowledgeTakeoverOnConfirmPrompt = true;
                                           mre.Set();
                                       };

                // Same blocking pattern as in ConfigureAsync: the dialog runs on the main thread
                // and the caller waits on the event.
                BeginInvokeOnMainThread(() => { WindowHelper.ShowConfirmBox(_ownerWindow, "Are you sure you want to continue?", promptMessage, onResult, new[] {"Yes", "No"}); });
                mre.Wait(cancellationToken);
                if (!_acknowledgeTakeoverOnConfirmPrompt)
                    throw new TaskCanceledException(promptMessage, null, cancellationToken);
                // Reruns with the flag now true, so the service receives the acknowledgement with
                // the same state.
                return await ConfirmAsync(state, cancellationToken).ConfigureAwait(false);
            }

            return newState;
        }

        [Outlet]
        private NSView deviceListContentView { get; set; }

        [Outlet]
        private NSTextField labelTagMergeExistingDevice { get; set; }

        [Outlet]
        private NSTextField labelTagMergeNewDevice { get; set; }

        [Outlet]
        private NSButton rbPublishAsExistingDevice { get; set; }

        [Outlet]
        private NSButton rbPublishAsNewDevice { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (deviceListContentView != null)
            {
                deviceListContentView.Dispose();
                deviceListContentView = null;
            }

            if (rbPublishAsExistingDevice != null)
            {
                rbPublishAsExistingDevice.Dispose();
                rbPublishAsExistingDevice = null;
            }

            if (rbPublishAsNewDevice != null)
            {
                rbPublishAsNewDevice.Dispose();
                rbPublishAsNewDevice = null;
            }

            if (labelTagMergeNewDevice != null)
            {
                labelTagMergeNewDevice.Dispose();
                labelTagMergeNewDevice = null;
            }

            if (labelTagMergeExistingDevice != null)
            {
                labelTagMergeExistingDevice.Dispose();
                labelTagMergeExistingDevice = null;
            }
        }

        internal static string FormatLastUpdateTime(DateTimeOffset lastUpdateTime)
        {
            // The time is converted to the local zone first, then formatted with the standard "f"
            // pattern: long date plus short time in the current culture.
            return $"{lastUpdateTime.ToLocalTime():f}";
        }

        private bool PublishAsNewDevice
        {
            get
            {
                bool publishAsNewDevice = false;
                // Confirmation can run off the main thread, so the radio state is read on the main
                // thread. InvokeOnMainThread waits for the delegate, so the local is set before it
                // is returned.
                InvokeOnMainThread(() =>
                                   {
                                       publishAsNewDevice = rbPublishAsNewDevice.State == NSCellStateValue.On;
                                   });
                return publishAsNewDevice;
            }
        }
    }
}
