/*
 * Shows a window with an exception's details, an email field and a comment box, and posts an XML
 * error report to the error report service. Init must be called before the window loads, because
 * AwakeFromNib reads the stored exception. Sending and cancelling both close the window, and when
 * exitOnClose is set both also exit the application. An email address is saved after a successful
 * send and pre-filled the next time the window opens.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Client;
using Oblatix.ManicTime.Shared.ErrorReports;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.PublicServer;
using System.Runtime.Serialization;

using Foundation;
using ManicTime.Client.ApplicationControlling;
using ManicTime.Client.Licensing;
using AppKit;
using CoreGraphics;

namespace ManicTime.Client.Tracker.Mac
{
	[Register("SendErrorViewController")]
    public partial class SendErrorViewController : NSWindowController
	{
        private readonly GlobalAppSettings _globalAppSettings;
        private Exception _exception;
        /// <summary>
        /// Stays null when no factory is passed or the factory throws, and then the report goes out
        /// with an empty license string.
        /// </summary>
        private ILR _lr;
        private readonly IApplicationController _applicationController;
        /// <summary>
        /// Defaults to true, so a caller that never calls Init gets the exit behaviour.
        /// </summary>
        private bool _exitOnClose = true;

        #region Constructors

        /// <summary>
        /// Called when created from unmanaged code
        /// </summary>
        public SendErrorViewController(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        /// <summary>
        /// Called when created directly from a XIB file
        /// </summary>
        [Export("initWithCoder:")]
        public SendErrorViewController(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        public SendErrorViewController(GlobalAppSettings globalAppSettings, IApplicationController applicationController, Func<ILR> lr = null)
            : base("SendErrorView")
        {
            try
            {
                // A failing license factory is logged and does not stop the dialog from being
                // built.
                _lr = lr?.Invoke();
            }
            catch (Exception e)
            {
                Oblatix.ManicTime.Shared.Logging.ApplicationLog.WriteError(e);
            }

            _applicationController = applicationController;

            _globalAppSettings = globalAppSettings;
            Initialize();
        }

        #endregion

        // Shared initialization code
        void Initialize()
		{
		}

	    public void Init(Exception exception, bool exitOnClose)
	    {
	        _exception = exception;
	        _exitOnClose = exitOnClose;
	    }


		// /Strongly typed window accessor
		public new SendErrorView Window
		{
			get { return (SendErrorView)base.Window; }
		}

        #region Outlets
        [Outlet]
        NSProgressIndicator ctrlProgressIndicator { get; set; }

        [Outlet]
        NSScrollView tbComment { get; set; }

        [Outlet]
        NSTextField tbEmail { get; set; }

        [Outlet]
        NSScrollView tbError { get; set; }

        #endregion

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            var email = _globalAppSettings.GetSnapshot().Get<string>("errorReports.email");
            if (!string.IsNullOrEmpty(email))
            {
                tbEmail.StringValue = email;
            }

            ((NSTextView)tbError.DocumentView).Value = _exception.ToString();
            ((NSTextView)tbError.DocumentView).Editable = false;

            // The controller disposes itself when the window closes, which fits its
            // ExternallyOwned registration.
            Window.WillClose += (sender, args) => Dispose();
        }


        [Action("OnCancel:")]
        void OnCancel(NSObject sender)
        {
            Window.Close();
            // ExitAsync is started without being awaited.
            if(_exitOnClose)
                _applicationController.ExitAsync();
        }

        [Action("OnSend:")]
        void OnSend(NSObject sender)
        {
            // The send runs fire-and-forget; errors are handled inside SendErrorReport.
            SendErrorReport().Forget();
        }

        private async Task SendErrorReport()
        {



            var url = ServiceUrls.ErrorReportService + "/save";

            try
            {
                ctrlProgressIndicator.Hidden = false;

                var error = CreateError(_exception);

                var license = _lr?.GetLicenseString() ?? "";

                // The version is prefixed with "M" before it goes into the report.
                var errorReport = SharedErrorReportFactory.Create("M" + Oblatix.ManicTime.Shared.SystemInformation.SystemInfo.Current.ApplicationVersion, license, error,
                    "", tbEmail.StringValue, ((NSTextView)tbComment.DocumentView).Value);

                using var httpClient = new HttpClient();

                using var response = await httpClient.PostAsync(url,
                    new StringContent(Serialize(errorReport), Encoding.UTF8, MediaTypes.ApplicationXml));

                // A status outside 2xx throws here, so the email is saved only after a successful
                // post.
                response.EnsureSuccessStatusCode();

                await SaveEmail(tbEmail.StringValue);

            }
            catch (Exception exception)
            {
                Oblatix.ManicTime.Shared.Logging.ApplicationLog.WriteError(exception);
            }
            finally
            {
                // This runs whether or not the send succeeded, so the window closes and may exit
                // the app even when the report was lost.
                ctrlProgressIndicator.Hidden = true;
                Window.Close();
                if (_exitOnClose)
                    _applicationController.ExitAsync().Forget();
            }
        }

        private async Task SaveEmail(string email)
        {
            // An empty email is not saved, which leaves any previously saved address in place.
            if (!string.IsNullOrEmpty(email))
            {
                using (var settingsUpdater = await _globalAppSettings.GetUpdaterAsync())
                {
                    settingsUpdater.Update("errorReports.email", email);
                    await settingsUpdater.CommitAsync();
                }
            }
        }

        private string Serialize(ErrorReport errorReport)
        {
            using (var ms = new MemoryStream())
            {
                var serializer = new DataContractSerializer(typeof(ErrorReport));
                serializer.WriteObject(ms, errorReport);

                // The serialized bytes are decoded as UTF-8 to build the string body for
                // StringContent.
                return new UTF8Encoding(false).GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// Copies the inner exception chain recursively: an exception with one inner exception
        /// gives an Error whose InnerError has InnerError null.
        /// </summary>
        private static Error CreateError(Exception exception)
        {
            if (exception == null)
                return null;

            return new Error()
            {
                ErrorType = exception.GetType().ToString(),
                Message = exception.Message,
                StackTrace = exception.StackTrace,
                InnerError = CreateError(exception.InnerException)
            };
        }
    }
}
