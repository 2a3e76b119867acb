/*
 * Registered with the Objective-C runtime as AwayWindow so a nib can create it; it adds nothing to
 * NSWindow.
 */
using System;

using Foundation;
using AppKit;

namespace ManicTime.Mac
{
	[Register ("AwayWindow")]
	public class AwayWindow : NSWindow
	{
		public AwayWindow (IntPtr handle) : base (handle)
		{
		}
		[Export ("initWithCoder:")]
		public AwayWindow (NSCoder coder) : base (coder)
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();
		}
	}
}
