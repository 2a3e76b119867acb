using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Client.Licensing.Cloud.Settings
{
    public class CloudLicense
    {
        public string Email { get; set; }
    }

    /// <summary>The cloud licence the settings hold (null when the licence is not a cloud one); the licence service's answer for a licence.</summary>
    public class CloudLicenseService
    {
        private readonly ILR _lr;
        private readonly LicenseServiceClient _licenseServiceClient;

        public CloudLicenseService(ILR lr, LicenseServiceClient licenseServiceClient)
        {
            _lr = lr;
            _licenseServiceClient = licenseServiceClient;
        }

        public CloudLicense GetLicense()
        {
            var license = _lr.Get();
            return license?.LicenseType == LicenseType.Cloud ? CloudLicenseWebTokenReader.Read(license.LicenseData) : null;
        }

        /// <summary>
        /// The status of a cloud or server licence, as the licence service answers it for the licence's key (cloud:
        /// the sign-in's access token); a refusal is not valid.
        /// </summary>
        public async Task<LicenseStatus> CheckLicenseAsync(License license, CancellationToken cancellationToken)
            => await _licenseServiceClient.GetLicenseDataAsync(license.LicenseType, license.LicenseKey, cancellationToken).ConfigureAwait(false) == null
                ? LicenseStatus.Unlicensed
                : LicenseStatus.Ok;
    }
}
