using System;
using System.Reactive.Linq;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;

namespace ManicTime.Client.Licensing.LicenseWindowPublishing
{
    /// <summary>Asks for the configuration wizard when the licence status is not valid (at once, then on each change).</summary>
    public class LicenseWindowPublisherService
    {
        private readonly IObservableLicenseStatus _licenseStatus;

        public LicenseWindowPublisherService(IObservableLicenseStatus licenseStatus)
        {
            _licenseStatus = licenseStatus;
        }

        /// <summary>
        /// DistinctUntilChanged runs before the filter, so Invalid, Undefined, Invalid raises two
        /// events, while Invalid, Invalid raises one. Undefined and valid statuses never raise one.
        /// </summary>
        public IObservable<ShowLicenseWindowEvent> Observe() => _licenseStatus.Observe()
            .DistinctUntilChanged()
            .Where(status => status != LicenseStatus.Undefined && !status.IsValid())
            .Select(status => new ShowLicenseWindowEvent(ConfigurationMode.Full, ConfigurationOpenReason.General, status));
    }

    /// <summary>
    /// Events from this service always carry ConfigurationMode.Full and
    /// ConfigurationOpenReason.General.
    /// </summary>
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
