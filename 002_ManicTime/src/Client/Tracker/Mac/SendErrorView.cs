/*
 * Window class registered for native use as SendErrorView. Its two constructors serve AppKit
 * loading from a handle or coder and add no setup.
 */
using System;
using AppKit;
using Foundation;
using ManicTime.Client.ApplicationControlling;

namespace ManicTime.Client.Tracker.Mac
{
	[Register("SendErrorView")]
	public class SendErrorView : NSWindow
	{
		public SendErrorView(IntPtr handle)
			: base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public SendErrorView(NSCoder coder)
			: base(coder)
		{
			Initialize();
		}

		void Initialize()
		{
		}

		void ReleaseDesignerOutlets()
		{
		}
	}
}
