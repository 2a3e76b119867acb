/*
 * Returns the key bytes and two file paths for legacy license data: one file in the app's data
 * directory and a backup under the user's documents folder.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using ManicTime.Client.Licensing;
using System;
using System.IO;
using System.Text;

namespace ManicTime.Mac.Licensing
{
    public class LegacyLicenseProvider : ILLProvider
    {
        private readonly GlobalAppSettings _appSettings;

        public LegacyLicenseProvider(GlobalAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        private readonly byte[] _entropyKey = Encoding.UTF8.GetBytes("ENTROPY_KEY_PLACEHOLDER");

        public (byte[], string, string) GetLLData()
        {
            // The data directory is read from a settings snapshot taken on every call, so a
            // changed directory is picked up.
            var licencePath = Path.Combine(_appSettings.GetSnapshot().DataDir(), ".license");
            // The backup name is the same key bytes decoded as text, with a leading dot and a .dat
            // suffix, placed in .local/share/manictime under MyDocuments.
            var licenceBackupPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                ".local" + Path.DirectorySeparatorChar + "share" + Path.DirectorySeparatorChar + "manictime" + Path.DirectorySeparatorChar,
                "." + Encoding.Default.GetString(_entropyKey) + ".dat");
            return (_entropyKey, licencePath, licenceBackupPath);
        }
    }
}
