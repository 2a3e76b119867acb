/*
 * Picks the window for an exception. A help window is used when the exception carries an error
 * code and a matching English help resource exists; otherwise the send-error window is used. Both
 * are created fresh through factory delegates and opened as top windows.
 */
using System;

using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.SystemInformation;

using ManicTime.Client.ErrorCodeHandling;
using ManicTime.Client.Licensing;
using ManicTime.Mac;
using ManicTime.Mac.SendErrorView;

namespace ManicTime.Client.Tracker.Mac
{
	public class ErrorService
	{
		private readonly ILR _lr;
		private readonly Func<SendErrorViewController> _sendErrorViewController;
		private readonly Func<NiceErrorViewController> _niceErrorViewController;
		private readonly ErrorCodeResourceCache _errorCodeResourceCache;

		public ErrorService(
			ILR lr,
			Func<SendErrorViewController> sendErrorViewController,
			Func<NiceErrorViewController> niceErrorViewController,
			ErrorCodeResourceCache errorCodeResourceCache)
		{
			_lr = lr;
			_sendErrorViewController = sendErrorViewController;
			_niceErrorViewController = niceErrorViewController;
			_errorCodeResourceCache = errorCodeResourceCache;

		}

		public void ShowError(Exception exception, bool closeOnExit)
		{
			var exceptionInfo = ExceptionInfo.Create(exception);

			if (exceptionInfo.ErrorCodeInfo != null)
			{
				// The help filter combines the error code, the current system info and the license
				// type. A null cache or a missing resource falls through to the send-error window.
				var filter = ErrorCodeFilter.CreateFromErrorCodeAndClientInfo(exceptionInfo.ErrorCodeInfo, SystemInfo.Current, _lr.GetLicenseType());
				var helpResource = _errorCodeResourceCache?.GetHelp(filter, "en");

				if (helpResource != null)
				{
					var view = _niceErrorViewController();
					view.Init(exception, helpResource, closeOnExit);
					WindowHelper.OpenTopWindow(view, null);
					return;
				}
			}

			var sendErrorViewController = _sendErrorViewController();
			sendErrorViewController.Init(exception, closeOnExit);
			WindowHelper.OpenTopWindow(sendErrorViewController, null);
		}
	}
}
