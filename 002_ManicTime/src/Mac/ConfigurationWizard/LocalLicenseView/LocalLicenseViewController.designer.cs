using Foundation;

namespace ManicTime.Mac.ConfigurationWizard.LocalLicenseView
{
    partial class LocalLicenseViewController
    {
        [Outlet]
        AppKit.NSButton btnEnterLicense { get; set; }

        [Outlet]
        AppKit.NSTextField labelLicenseKey { get; set; }

        [Outlet]
        AppKit.NSTextField labelLicenseName { get; set; }

        [Outlet]
        AppKit.NSTextField labelStatus { get; set; }

        [Outlet]
        AppKit.NSMatrix mtxLicenseType { get; set; }

        [Outlet]
        AppKit.NSTextField tbLicenseKey { get; set; }

        [Outlet]
        AppKit.NSTextField tbLicenseName { get; set; }

        [Outlet]
        AppKit.NSBox viewBox { get; set; }

        void ReleaseDesignerOutlets()
        {
            if (btnEnterLicense != null)
            {
                btnEnterLicense.Dispose();
                btnEnterLicense = null;
            }

            if (labelLicenseKey != null)
            {
                labelLicenseKey.Dispose();
                labelLicenseKey = null;
            }

            if (labelLicenseName != null)
            {
                labelLicenseName.Dispose();
                labelLicenseName = null;
            }

            if (labelStatus != null)
            {
                labelStatus.Dispose();
                labelStatus = null;
            }

            if (mtxLicenseType != null)
            {
                mtxLicenseType.Dispose();
                mtxLicenseType = null;
            }

            if (tbLicenseKey != null)
            {
                tbLicenseKey.Dispose();
                tbLicenseKey = null;
            }

            if (tbLicenseName != null)
            {
                tbLicenseName.Dispose();
                tbLicenseName = null;
            }

            if (viewBox != null)
            {
                viewBox.Dispose();
                viewBox = null;
            }
        }
    }
}
