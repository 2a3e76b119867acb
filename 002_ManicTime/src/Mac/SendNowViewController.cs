/*
 * Popup view for sync status and manual sync. Each time it appears, ViewWillAppear fills two
 * status rows, timelines and tag list, from the last-synchronization service and enables Send Now
 * only when neither is syncing. Button handlers show a stored error, start a sync without waiting,
 * or sync and then open the server URL. Each handler ends by calling the close delegate passed to
 * Initialize, so Initialize must run before any button can be clicked.
 */
using Foundation;
using System;
using AppKit;
using ManicTime.Client.Tracker.LocalStoreWriting;
using Oblatix.ManicTime.Shared.AppSettings;
using ManicTime.Client.Tracker.Mac;
using ManicTime.Client.Synchronization;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;

namespace ManicTime.Mac
{
    [Register("SendNowViewController")]
    public partial class SendNowViewController : NSViewController
    {
        /// <summary>
        /// Supplied by Initialize and called with the clicked control at the end of every action
        /// handler.
        /// </summary>
        private Action<NSObject> _closePopupWindow;

        private readonly LastSynchronizationService _lastSyncService;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly ErrorService _errorService;
        private readonly ServerSyncService _serverSyncService;

        #region Constructors

        // Called when created from unmanaged code
        public SendNowViewController(IntPtr handle) : base(handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public SendNowViewController(NSCoder coder) : base(coder)
        {
        }

        // Call to load from the XIB/NIB file
        public SendNowViewController(ServerSyncService serverSyncService, LastSynchronizationService lastSyncService, GlobalAppSettings globalAppSettings, ErrorService errorService, ILocalStoreWriter localStoreWriter) : base("SendNowView", NSBundle.MainBundle)
        {
            _lastSyncService = lastSyncService;
            _globalAppSettings = globalAppSettings;
            _errorService = errorService;
            _serverSyncService = serverSyncService;
        }
        
        #endregion

        //strongly typed view accessor
        public new SendNowView View => (SendNowView)base.View;

        public void Initialize(Action<NSObject> closePopupWindow)
        {
            _closePopupWindow = closePopupWindow;
        }

        public override void ViewWillAppear()
        {
            base.ViewWillAppear();

            // The same helper fills both rows, each with its own label, error button, busy flag,
            // last success time and last error.
            SetStatusLabel(lblSentAt, btnSendDataError, _lastSyncService.IsTimelinesSyncing, _lastSyncService.LastSuccessfullSync, _lastSyncService.LastSynchronizationError);

            SetStatusLabel(lblTagsSyncedAt, btnTagSyncError, _lastSyncService.IsTagListSyncing, _lastSyncService.LastTagListSuccessfullSync, _lastSyncService.LastTagListSynchronizationError);

            SendNowButton.Enabled = !_lastSyncService.IsTimelinesSyncing && !_lastSyncService.IsTagListSyncing;
        }

        /// <summary>
        /// Precedence is syncing, then error, then last success: a row reads "Syncing..." even if
        /// the previous run failed, and DateTime.MinValue stands for never synced and shows
        /// "Unknown".
        /// </summary>
        private static void SetStatusLabel(NSTextField field, NSButton errorButton, bool isSynchronizing, DateTime lastSuccessfullSync, Exception synchronizationError)
        {
            if(isSynchronizing)
            {
                field.TextColor = NSColor.ControlText;

                errorButton.Hidden = true;

                field.StringValue = "Syncing...";
            }
            else if(synchronizationError != null)
            {
                field.TextColor = NSColor.Red;

                field.StringValue = "Error syncing";

                // The error button is visible only in the error state, so its click handler is
                // reachable only when an error was recorded at the time the view appeared.
                errorButton.Hidden = false;
            }
            else
            {
                field.TextColor = NSColor.ControlText;

                errorButton.Hidden = true;

                field.StringValue = lastSuccessfullSync != DateTime.MinValue
                    ? lastSuccessfullSync.ToAgoString()
                    : "Unknown";
            }
        }

        partial void OnGoToServer(NSObject sender)
        {
            IGlobalAppSettingsSnapshot globalAppSettingsSnapshot = _globalAppSettings.GetSnapshot();

            SettingsServer serverSettings = globalAppSettingsSnapshot.GetServer();

            // With no server configured nothing is synced or opened, but the popup still closes
            // below.
            if (serverSettings is not null)
            {
                // Runs off the UI thread because it blocks on the sync; the browser opens only
                // after the sync finishes so the server shows fresh data. A failed sync or a
                // malformed URL is shown in the error window instead.
                Task.Run(() =>
                {
                    try
                    {
                        _serverSyncService.SyncNowAsync(CancellationToken.None).Wait();

                        // Round-tripping through Uri normalises the stored URL.
                        NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(new Uri(serverSettings.Url).ToString()));
                    }
                    catch (Exception e)
                    {
                        // The error window is UI, so it is shown from the main thread rather than
                        // from the worker task.
                        InvokeOnMainThread(() => _errorService.ShowError(e, false));
                    }
                });
            }

            // Closes at once without waiting for the sync and browser step started above.
            _closePopupWindow(sender);
        }

        partial void OnSendDataError(NSObject sender)
        {
            // The error may have been cleared after the view appeared; in that case the popup just
            // closes.
            if (_lastSyncService.LastSynchronizationError != null)
            {
                _errorService.ShowError(_lastSyncService.LastSynchronizationError, false);
            }

            _closePopupWindow(sender);
        }

        partial void OnSendNowClick(NSObject sender)
        {
            // The sync is started without waiting and the popup closes at once; its progress shows
            // the next time the view appears.
            _serverSyncService.SyncNowAsync(CancellationToken.None).Forget();

            _closePopupWindow(sender);
        }

        partial void OnTagSyncError(NSObject sender)
        {
            if (_lastSyncService.LastTagListSynchronizationError != null)
            {
                // Same pattern as the timelines error, using the tag-list error instead.
                _errorService.ShowError(_lastSyncService.LastTagListSynchronizationError, false);
            }

            _closePopupWindow(sender);
        }
    }
}
