using System;

using Foundation;
using AppKit;

namespace ManicTime.Mac
{
    [Register("PreferencesView")]
    public partial class PreferencesView : NSWindow
    {
        #region Constructors

        // Called when created from unmanaged code
        public PreferencesView(IntPtr handle) : base(handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public PreferencesView(NSCoder coder) : base(coder)
        {
        }

        // Shared initialization code
        public override void AwakeFromNib()
        {
            // Needed only as the XIB hook; this window keeps no state of its own.
            base.AwakeFromNib();
        }
        #endregion
    }
}
