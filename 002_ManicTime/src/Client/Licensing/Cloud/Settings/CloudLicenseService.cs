using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;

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
        /// The status of a cloud or server licence. The licence service is asked for the licence's key (cloud: the
        /// sign-in's access token), but the licence data it answers with can't be verified here, so no answer makes the
        /// licence valid: a refusal is not valid, and any other answer is logged and not valid either.
        /// </summary>
        public async Task<LicenseStatus> CheckLicenseAsync(License license, CancellationToken cancellationToken)
        {
            try
            {
                if (await _licenseServiceClient.GetLicenseDataAsync(license.LicenseType, license.LicenseKey, cancellationToken).ConfigureAwait(false) != null)
                    ApplicationLog.WriteWarning($"The licence service answered with {license.LicenseType} licence data, which can't be verified: the licence is not valid.");
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                ApplicationLog.WriteError(exception);
            }
            return LicenseStatus.Unlicensed;
        }
    }
}
