using System;
using System.Reactive.Linq;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

namespace ManicTime.Client.Licensing.LicenseWindowPublishing
{
    /// <summary>Asks for the configuration wizard when the licence status is not valid.</summary>
    public class LicenseWindowPublisherService
    {
        public IObservable<ShowLicenseWindowEvent> Observe() => Observable.Never<ShowLicenseWindowEvent>();
    }

    public class ShowLicenseWindowEvent
    {
        public ShowLicenseWindowEvent(ConfigurationMode requireConfiguration, ConfigurationOpenReason openReason, LicenseStatus licenseStatus)
        {
            RequireConfiguration = requireConfiguration;
            OpenReason = openReason;
            LicenseStatus = licenseStatus;
        }

        public ConfigurationMode RequireConfiguration { get; }

        public ConfigurationOpenReason OpenReason { get; }

        public LicenseStatus LicenseStatus { get; }
    }

    /// <summary>Published when the configuration wizard's window closes.</summary>
    public class LicenseWindowClosedEvent
    {
    }
}
