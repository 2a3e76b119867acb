using System;

using Foundation;
using AppKit;

namespace ManicTime.Mac
{
	/// <summary>
	/// Registered for the nib. Both constructors go through Initialize so setup has a single place.
	/// </summary>
	[Register ("MainMenuPopup")]
	public class MainMenuPopup : NSView
	{
		#region Constructors

		// Called when created from unmanaged code
		public MainMenuPopup (IntPtr handle) : base(handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public MainMenuPopup (NSCoder coder) : base(coder)
		{
			Initialize ();
		}

		void Initialize () {}

		#endregion
	}
}
