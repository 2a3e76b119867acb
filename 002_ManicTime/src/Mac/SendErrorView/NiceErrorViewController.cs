/*
 * Drives a friendly error dialog. The container constructor names the NiceErrorView nib, and Init
 * must supply the exception, error resource and exit flag before the window loads. AwakeFromNib
 * then shows the message and hides the help button when there is no help URL. The buttons close
 * the window and optionally exit the app, open a detailed send-error window for the same
 * exception, or open the help URL. The controller disposes itself when its window closes.
 */
using System;
using AppKit;
using Oblatix.ManicTime.Shared;
using ManicTime.Client.ApplicationControlling;
using ManicTime.Client.ErrorCodeHandling;
using ManicTime.Client.Tracker.Mac;
using Foundation;

namespace ManicTime.Mac.SendErrorView
{
    [Register ("NiceErrorViewController")]
    public class NiceErrorViewController : NSWindowController
    {
        private readonly Func<SendErrorViewController> _sendErrorViewController;
        private readonly IApplicationController _applicationController;
        private ErrorCodeResource _errorCodeResource;
        private Exception _exception = null;
        /// <summary>
        /// Defaults to true, so closing the dialog quits the application unless Init passes false.
        /// </summary>
        private bool _exitOnClose = true;

        public NiceErrorViewController (IntPtr handle) : base (handle)
        {
        }

        [Export ("initWithCoder:")]
        public NiceErrorViewController (NSCoder coder) : base (coder)
        {
        }
        public NiceErrorViewController(Func<SendErrorViewController> sendErrorViewController, IApplicationController applicationController)
            : base("NiceErrorView")
        {
            _sendErrorViewController = sendErrorViewController;
            _applicationController = applicationController;
        }

        public void Init(Exception exception, ErrorCodeResource errorCodeResource, bool exitOnClose)
        {
            _errorCodeResource = errorCodeResource;
            _exitOnClose = exitOnClose;
            this._exception = exception;
        }

        public override void AwakeFromNib ()
        {
            base.AwakeFromNib ();

            // Needs Init to have run first, because a null _errorCodeResource throws here.
            lblErrorDetails.StringValue = _errorCodeResource.Message;
            btnLearnMore.Hidden = _errorCodeResource.HelpUrl == null;

			// Disposing on close releases the native controller together with its window.
			Window.WillClose += (sender, args) =>
			{
				Dispose();
			};
        }

		/// <summary>
		/// Hides the base Window to return it typed as NiceErrorView, and the cast throws if the
		/// nib's window is of another class.
		/// </summary>
		public new NiceErrorView Window => (NiceErrorView)base.Window;

		[Outlet]
		private NSButton btnClose { get; set; }

		[Outlet]
		private NSButton btnLearnMore { get; set; }

		[Outlet]
		private NSTextField lblErrorDetails { get; set; }

		[Action("OnClose:")]
		private void OnClose(NSObject sender)
		{
			Window.Close();
			if (_exitOnClose)
			{
				// ExitAsync is started but not awaited, so OnClose returns at once.
				_applicationController.ExitAsync();
			}
		}

		[Action("OnErrorDetails:")]
		private void OnErrorDetails(NSObject sender)
		{
			// Each click builds a new SendErrorViewController from the factory and hands it the
			// stored exception.
			SendErrorViewController controller = _sendErrorViewController();
			controller.Init(_exception, false);
			WindowHelper.OpenTopWindow(controller, null);
		}

		[Action("OnLearnMore:")]
		private void OnLearnMore(NSObject sender)
		{
			if (_errorCodeResource.HelpUrl != null)
			{
				// The string goes through Uri first, so a malformed HelpUrl throws
				// UriFormatException instead of opening a browser.
				NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(new Uri(_errorCodeResource.HelpUrl).ToString()));
			}
		}

		private void ReleaseDesignerOutlets()
		{
			if (btnClose != null)
			{
				btnClose.Dispose();
				btnClose = null;
			}

			if (lblErrorDetails != null)
			{
				lblErrorDetails.Dispose();
				lblErrorDetails = null;
			}

			if (btnLearnMore != null)
			{
				btnLearnMore.Dispose();
				btnLearnMore = null;
			}
		}
	}
}
