using System;
using System.Linq;
using AppKit;
using Foundation;

namespace ManicTime.Mac
{
	[Register ("AboutView")]
	public partial class AboutView : NSWindow
	{
		#region Constructors

		// Called when created from unmanaged code
		public AboutView (IntPtr handle) : base (handle)
		{
		}
		
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public AboutView (NSCoder coder) : base (coder)
		{
		}

		#endregion

        /// <summary>
        /// Does nothing beyond the base call. The window is used as it was loaded from the XIB.
        /// </summary>
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
        }
	}
}
