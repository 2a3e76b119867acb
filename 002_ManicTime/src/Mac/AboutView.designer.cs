using Foundation;

namespace ManicTime.Mac
{
	partial class AboutView
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
