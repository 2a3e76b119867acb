// WARNING
//
// This file has been generated automatically by Visual Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System.CodeDom.Compiler;
using ObjCRuntime;

namespace ManicTime.Client.Tracker.Mac {
	partial class SendErrorViewController {
		void ReleaseDesignerOutlets ()
		{
			if (tbComment != null) {
				tbComment.Dispose ();
				tbComment = null;
			}

			if (tbEmail != null) {
				tbEmail.Dispose ();
				tbEmail = null;
			}

			if (tbError != null) {
				tbError.Dispose ();
				tbError = null;
			}

			if (ctrlProgressIndicator != null) {
				ctrlProgressIndicator.Dispose ();
				ctrlProgressIndicator = null;
			}
		}
	}
}
