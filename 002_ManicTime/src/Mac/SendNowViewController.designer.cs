using Foundation;

namespace ManicTime.Mac
{
    partial class SendNowViewController
    {
        [Outlet]
        AppKit.NSButton btnSendDataError { get; set; }

        [Outlet]
        AppKit.NSButton btnTagSyncError { get; set; }

        [Outlet]
        AppKit.NSTextField lblSentAt { get; set; }

        [Outlet]
        AppKit.NSTextField lblTagsSyncedAt { get; set; }

        [Outlet]
        AppKit.NSButton SendNowButton { get; set; }

        [Action("OnGoToServer:")]
        partial void OnGoToServer(NSObject sender);

        [Action("OnSendDataError:")]
        partial void OnSendDataError(NSObject sender);

        [Action("OnSendNowClick:")]
        partial void OnSendNowClick(NSObject sender);

        [Action("OnTagSyncError:")]
        partial void OnTagSyncError(NSObject sender);

        void ReleaseDesignerOutlets()
        {
            if (btnSendDataError != null)
            {
                btnSendDataError.Dispose();
                btnSendDataError = null;
            }

            if (btnTagSyncError != null)
            {
                btnTagSyncError.Dispose();
                btnTagSyncError = null;
            }

            if (lblSentAt != null)
            {
                lblSentAt.Dispose();
                lblSentAt = null;
            }

            if (lblTagsSyncedAt != null)
            {
                lblTagsSyncedAt.Dispose();
                lblTagsSyncedAt = null;
            }

            if (SendNowButton != null)
            {
                SendNowButton.Dispose();
                SendNowButton = null;
            }
        }
    }
}
