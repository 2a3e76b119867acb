using ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.ConfigurationWizard.FinishConfigurationView;
using ManicTime.Client.ConfigurationWizard.LocalLicenseView;
using ManicTime.Client.ConfigurationWizard.PublishSettingsView;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using ManicTime.Client.Licensing;
using ManicTime.Client.Synchronization;

namespace ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState
{
    /// <summary>Which pages the wizard shows.</summary>
    public enum ConfigurationMode
    {
        Full,
        Selector,
        License,
        Server,
        ServerContactingPoint
    }

    public enum ConfigurationOpenReason
    {
        General,
        ByUser,
        User = ByUser,
        ServerAuthenticationFailed
    }

    /// <summary>What the wizard has gathered so far, and what each page is to show.</summary>
    public record ConfigurationState
    {
        public ConfigurationMode Mode { get; init; }

        public ConfigurationOpenReason OpenReason { get; init; }

        /// <summary>Where the configuration comes from; null until it is chosen.</summary>
        public ConfigurationSource? ConfigurationSource { get; init; }

        /// <summary>The licence chosen, saved when the wizard finishes; null when none was chosen.</summary>
        public CreateLicense License { get; init; }

        /// <summary>Why the licence chosen was refused; the finish page shows it.</summary>
        public LicenseError? LicenseError { get; init; }

        /// <summary>The server chosen, saved when the wizard finishes; null for none.</summary>
        public SettingsServer Server { get; init; }

        /// <summary>On the server path without a valid licence, what the licence page tells of the server's licence.</summary>
        public LocalLicenseViewPreferences.LocalLicenseMessage? ServerLicenseMessage { get; init; }

        public ConfigurationSourceViewPreferences ConfigurationSourceViewPreferences { get; init; }

        public LocalLicenseViewPreferences LocalLicenseViewPreferences { get; init; }

        public CredentialsViewPreferences CredentialsViewPreferences { get; init; }

        public DeviceSelectionViewPreferences DeviceSelectionViewPreferences { get; init; }

        public PublishSettingsViewPreferences PublishSettingsViewPreferences { get; init; }

        public FinishViewPreferences FinishViewPreferences { get; init; }
    }
}
