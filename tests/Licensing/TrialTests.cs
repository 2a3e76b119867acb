using ManicTime.Client;
using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.Cloud;
using ManicTime.Client.Licensing.Cloud.Settings;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.PublicServer;

namespace Tests.Licensing
{
    public class TrialTests : IDisposable
    {
        private readonly string _dataDir = Directory.CreateTempSubdirectory("trial").FullName;
        private readonly GlobalAppSettings _settings = new GlobalAppSettings();
        private readonly Trial _trial = new Trial();
        /// <summary>
        /// The variable is process-wide, so it is kept here and restored in Dispose.
        /// </summary>
        private readonly string _documents = Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");

        public TrialTests()
        {
            // The trial's record is in the user's Library, under the home folder that MyDocuments stands for.
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", _dataDir);
            // Creates the record's folder, so Record can write the file.
            Directory.CreateDirectory(Path.GetDirectoryName(Trial.FilePath));
            _settings.SetClientDefaults();
            _settings.Defaults = _settings.Defaults.Update("paths.dataDir", _dataDir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", _documents);
            Directory.Delete(_dataDir, true);
        }

        /// <summary>
        /// The record holds two round-trip UTC times: start, then last seen.
        /// </summary>
        private void Record(double startDaysAgo, double lastSeenDaysAgo, string text = null)
            => File.WriteAllText(Trial.FilePath, text ?? string.Join("\n",
                DateTimeOffset.UtcNow.AddDays(-startDaysAgo).ToString("o"), DateTimeOffset.UtcNow.AddDays(-lastSeenDaysAgo).ToString("o")));

        [Fact]
        public void DaysAreCountedFromTheRecordedStartAndNeitherAClockSetBackNorAnUnreadableRecordGivesThemAgain()
        {
            // With no record, the full trial is left, and Begin keeps that.
            Assert.Equal(Trial.Days, _trial.DaysLeft);
            _trial.Begin();
            Assert.Equal(Trial.Days, _trial.DaysLeft);

            // 10.5 days used counts as 10, and Begin does not restart an existing record.
            Record(10.5, 10.5);
            _trial.Begin();
            Assert.Equal(Trial.Days - 10, _trial.DaysLeft);

            // Started Days + 1 ago gives 0, never a negative number.
            Record(Trial.Days + 1, 0);
            Assert.Equal(0, _trial.DaysLeft);

            // Last seen running 31 days after its start, now the clock says 5 days after it.
            Record(5, -(Trial.Days - 4));
            Assert.Equal(0, _trial.DaysLeft);
            // Running again with the clock set back does not bring the days back.
            _trial.KeepCounted();
            Assert.Equal(0, _trial.DaysLeft);

            // An unreadable record gives 0 days, not a fresh trial.
            Record(0, 0, "not a date");
            Assert.Equal(0, _trial.DaysLeft);
        }

        [Fact]
        public async Task AnExpiredTrialInTheSettingsIsNotValidWhateverDaysTheSettingsGive()
        {
            // The 99 days in the settings are ignored; the days come from the record only.
            _settings.AddReadOnlySource(new MemorySettingsSource(new DynamicSettings("{\"license\":{\"LicenseType\":\"Trial\",\"TrialDaysLeft\":99}}")));
            var lr = new LicenseReader(new SettingsBasedLicenseProvider(_settings), _trial);
            var status = new ObservableLicenseStatus(lr, new CloudLicenseService(lr, null));
            var updater = new LicenseUpdater(_settings, _trial, status);
            // Started exactly Days ago, so 0 days are left.
            Record(Trial.Days, Trial.Days);

            await status.RefreshAsync(CancellationToken.None);

            Assert.Equal(0, lr.Get().TrialDaysLeft);
            Assert.Equal(LicenseStatus.Unlicensed, status.LicenseStatus);
            // Saving a trial again is refused once it has expired.
            Assert.Equal(LicenseError.NotValid, await updater.SaveAsync(CreateLicense.Trial, CancellationToken.None));
        }

        [Fact]
        public async Task ACloudLicenceIsNotValidOnTheLicenceServicesWordAlone()
        {
            _settings.AddReadOnlySource(new MemorySettingsSource(new DynamicSettings("{\"license\":{\"LicenseType\":\"Cloud\",\"LicenseKey\":\"token\"}}")));
            ServiceUrls.Initialize(_settings);
            var lr = new LicenseReader(new SettingsBasedLicenseProvider(_settings), _trial);
            // The service answers every request with licence data, and the status must still be
            // Unlicensed.
            var status = new ObservableLicenseStatus(lr, new CloudLicenseService(lr, new LicenseServiceClient(new LicenceDataAnswer())));

            await status.RefreshAsync(CancellationToken.None);

            Assert.Equal(LicenseStatus.Unlicensed, status.LicenseStatus);
        }

        /// <summary>A licence service that answers every request with licence data.</summary>
        private class LicenceDataAnswer : HttpMessageHandler, IHttpClientFactory
        {
            /// <summary>
            /// The handler is not disposed with the client, so each new client can use it again.
            /// </summary>
            public HttpClient CreateClient(string name) => new HttpClient(this, false);

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
                => Task.FromResult(new HttpResponseMessage(System.Net.HttpStatusCode.OK) { Content = new StringContent("{\"licenseData\":\"x\"}") });
        }
    }
}
