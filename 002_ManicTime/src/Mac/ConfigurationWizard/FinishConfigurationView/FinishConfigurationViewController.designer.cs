using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.FinishConfigurationView
{
    partial class FinishConfigurationViewController
    {
        [Outlet]
        AppKit.NSTextField labelConfigurationResult { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (labelConfigurationResult != null)
            {
                labelConfigurationResult.Dispose();
                labelConfigurationResult = null;
            }
        }
    }
}
