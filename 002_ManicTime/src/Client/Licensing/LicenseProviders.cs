using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Licensing.Cloud.Settings;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;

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
        internal const string LicenseKey = "license";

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
        private readonly Trial _trial;

        public LicenseReader(ILicenseProvider licenseProvider, Trial trial)
        {
            _licenseProvider = licenseProvider;
            _trial = trial;
        }

        public License Get()
        {
            var license = _licenseProvider.GetLicense();
            if (license?.LicenseType == LicenseType.Trial)
                license.TrialDaysLeft = _trial.DaysLeft;
            return license;
        }
    }

    public class LicenseUpdater : ILU
    {
        private readonly GlobalAppSettings _appSettings;
        private readonly Trial _trial;
        private readonly ObservableLicenseStatus _licenseStatus;

        public LicenseUpdater(GlobalAppSettings appSettings, Trial trial, ObservableLicenseStatus licenseStatus)
        {
            _appSettings = appSettings;
            _trial = trial;
            _licenseStatus = licenseStatus;
        }

        public License Create(CreateLicense createLicense) => createLicense.Type == LicenseType.Trial
            ? new License { LicenseType = LicenseType.Trial, TrialDaysLeft = _trial.DaysLeft }
            : new License { LicenseType = createLicense.Type, Name = createLicense.Name, LicenseKey = createLicense.Key };

        /// <summary>
        /// Why the licence can't be used; null when it can. Only a trial with days left can: no professional key
        /// is valid, as the rule that checks keys is not ours to make.
        /// </summary>
        public LicenseError? Check(CreateLicense createLicense)
            => createLicense.Type == LicenseType.Trial && _trial.DaysLeft > 0 ? null : LicenseError.NotValid;

        /// <summary>Saves the licence in the settings (a trial starts then) and checks the status again.</summary>
        public async Task<LicenseError?> SaveAsync(CreateLicense createLicense, CancellationToken cancellationToken)
        {
            if (Check(createLicense) is { } error)
                return error;
            _trial.Begin();
            using (var updater = await _appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false))
            {
                updater.Update(SettingsBasedLicenseProvider.LicenseKey, Create(createLicense));
                await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
            }
            await _licenseStatus.RefreshAsync(cancellationToken).ConfigureAwait(false);
            return null;
        }
    }

    public class ObservableLicenseStatus : IObservableLicenseStatus
    {
        private readonly BehaviorSubject<LicenseStatus> _status = new BehaviorSubject<LicenseStatus>(LicenseStatus.Undefined);
        private readonly ILR _lr;
        private readonly CloudLicenseService _cloudLicenseService;

        public ObservableLicenseStatus(ILR lr, CloudLicenseService cloudLicenseService)
        {
            _lr = lr;
            _cloudLicenseService = cloudLicenseService;
        }

        public LicenseStatus LicenseStatus => _status.Value;

        public IObservable<LicenseStatus> Observe() => _status.AsObservable();

        /// <summary>Checks the licence of the settings again and publishes its status.</summary>
        public async Task RefreshAsync(CancellationToken cancellationToken)
        {
            var license = _lr.Get();
            switch (license?.LicenseType)
            {
                case LicenseType.Trial:
                    _status.OnNext(license.TrialDaysLeft > 0 ? LicenseStatus.Ok : LicenseStatus.Unlicensed);
                    break;
                case LicenseType.Cloud:
                case LicenseType.ProfessionalServerLicense:
                    try
                    {
                        _status.OnNext(await _cloudLicenseService.CheckLicenseAsync(license, cancellationToken).ConfigureAwait(false));
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        // A licence the service did not confirm is not valid.
                        ApplicationLog.WriteError(ex);
                        _status.OnNext(LicenseStatus.Unlicensed);
                    }
                    break;
                default:
                    // No licence, or a professional one: no key is valid.
                    _status.OnNext(LicenseStatus.Unlicensed);
                    break;
            }
        }
    }
}
