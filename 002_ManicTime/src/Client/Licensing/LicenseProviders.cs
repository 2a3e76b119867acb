using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Client.Licensing
{
    /// <summary>Reads the current licence; null when there is none.</summary>
    public interface ILR
    {
        License Get();
    }

    public static class LRExtensions
    {
        public static LicenseType? GetLicenseType(this ILR lr) => lr.Get()?.LicenseType;

        /// <summary>The licence as error reports name it: its type and owner, never its key.</summary>
        public static string GetLicenseString(this ILR lr)
        {
            var license = lr.Get();
            return license == null ? string.Empty : $"{license.LicenseType} {license.Name}".Trim();
        }
    }

    /// <summary>Makes the licence the user chose.</summary>
    public interface ILU
    {
        License Create(CreateLicense createLicense);
    }

    /// <summary>Where the licence comes from.</summary>
    public interface ILicenseProvider
    {
        License GetLicense();
    }

    /// <summary>The legacy licence file: its key, its path and its backup path.</summary>
    public interface ILLProvider
    {
        (byte[], string, string) GetLLData();
    }

    public interface IObservableLicenseStatus
    {
        LicenseStatus LicenseStatus { get; }

        /// <summary>The current status at once, then each change.</summary>
        IObservable<LicenseStatus> Observe();
    }

    public class SettingsBasedLicenseProvider : ILicenseProvider
    {
        private const string LicenseKey = "license";

        private readonly GlobalAppSettings _appSettings;

        public SettingsBasedLicenseProvider(GlobalAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        public License GetLicense() => _appSettings.GetSnapshot().Get<License>(LicenseKey);
    }

    public class LicenseReader : ILR
    {
        private readonly ILicenseProvider _licenseProvider;

        public LicenseReader(ILicenseProvider licenseProvider)
        {
            _licenseProvider = licenseProvider;
        }

        public License Get() => _licenseProvider.GetLicense();
    }

    public class LicenseUpdater : ILU
    {
        public License Create(CreateLicense createLicense) => throw new NotImplementedException(Issues.Licensing);
    }

    public class ObservableLicenseStatus : IObservableLicenseStatus
    {
        private readonly BehaviorSubject<LicenseStatus> _status = new BehaviorSubject<LicenseStatus>(LicenseStatus.Undefined);

        public LicenseStatus LicenseStatus => _status.Value;

        public IObservable<LicenseStatus> Observe() => _status.AsObservable();
    }
}
