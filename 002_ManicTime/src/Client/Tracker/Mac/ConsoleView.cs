/*
 * Window class registered for native use as ConsoleView. Both constructors serve AppKit loading
 * from a handle or a coder and add no setup.
 */
using System;
using AppKit;
using Foundation;
using ManicTime.Client.ApplicationControlling;

namespace ManicTime.Client.Tracker.Mac
{
	[Register("ConsoleView")]
	public class ConsoleView : NSWindow
	{
		public ConsoleView(IntPtr handle)
			: base(handle)
		{
			Initialize();
		}

		[Export("initWithCoder:")]
		public ConsoleView(NSCoder coder)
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
