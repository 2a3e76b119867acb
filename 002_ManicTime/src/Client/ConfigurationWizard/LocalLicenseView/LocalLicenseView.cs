using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.Licensing;

namespace ManicTime.Client.ConfigurationWizard.LocalLicenseView
{
    public interface ILocalLicenseConfigurationView : IConfigurationView
    {
    }

    public class LocalLicenseViewPreferences
    {
        public enum LocalLicenseMessage
        {
            LicenseOnServer,
            NoServerLicense,
            InvalidServerLicense,
            UpgradeExpired,
            TrialExpiring
        }

        public bool Skip { get; init; }

        /// <summary>The licence confirmed when the page is skipped.</summary>
        public CreateLicense PredeterminedLicense { get; init; }

        /// <summary>The stored licence; null when there is none.</summary>
        public License License { get; init; }

        /// <summary>The banner to show; null for none.</summary>
        public LocalLicenseMessage? Message { get; init; }

        public bool CanChangeLicense { get; init; }

        public bool IsLicenseValid { get; init; }
    }
}
