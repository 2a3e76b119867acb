using System;
using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Client.Licensing.Cloud.Settings
{
    public class CloudLicense
    {
        public string Email { get; set; }
    }

    /// <summary>The cloud licence the settings hold, or null when the licence is not a cloud one.</summary>
    public class CloudLicenseService
    {
        private readonly ILR _lr;

        public CloudLicenseService(ILR lr)
        {
            _lr = lr;
        }

        public CloudLicense GetLicense()
        {
            var license = _lr.Get();
            return license?.LicenseType == LicenseType.Cloud ? CloudLicenseWebTokenReader.Read(license.LicenseData) : null;
        }

        /// <summary>
        /// The status of a cloud or server licence, as the licence service answers it (its stand-in always
        /// refuses). The seam for the client of that service.
        /// </summary>
        public Task<LicenseStatus> CheckLicenseAsync(License license, CancellationToken cancellationToken)
            => throw new NotImplementedException(Issues.Server);
    }
}
