/*
 * Asks the version service for the latest Mac client version for the current culture and compares
 * it with the running application's version. When the reported version is newer, the details are
 * kept in NewVersionDetails and a VersionUpdateAvailable is published to subscribers, who receive
 * it on the default scheduler. The fetched details are returned whether or not they are newer.
 */
using Oblatix.ManicTime.Shared.PublicServer;
using Oblatix.ManicTime.Shared.SystemInformation;
using ManicTime.Client.VersionService;
using System;
using System.Globalization;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace ManicTime.Mac.StartupServices.VersionCheck
{
    public class VersionChecker
    {
        public VersionDetails? NewVersionDetails { get; private set; }
        public bool VersionUpdateAvailable => NewVersionDetails != null;
        /// <summary>
        /// Subjects do not replay, so a subscriber only sees updates published after it subscribed;
        /// earlier findings remain visible through NewVersionDetails.
        /// </summary>
        Subject<VersionUpdateAvailable> _versionUpdateAvailableSubject = new Subject<VersionUpdateAvailable>();

        private readonly VersionServiceClient _versionServiceClient;
        public VersionChecker(VersionServiceClient versionServiceClient)
        {
            _versionServiceClient = versionServiceClient;
        }

        public IObservable<VersionUpdateAvailable> ObserveVersionUpdateAvailability()
        {
            return _versionUpdateAvailableSubject.ObserveOn(Scheduler.Default);
        }

        public async Task<VersionDetails> CheckForNewVersionAsync(CancellationToken cancellationToken)
        {
            var details = await _versionServiceClient.GetLatestVersionNumberAsync("ManicTime/Client/Mac", CultureInfo.CurrentCulture.Name, false, cancellationToken).ConfigureAwait(false);
            // A later check that finds nothing newer leaves the earlier NewVersionDetails in
            // place.
            if (NewerVersionAvailable(details))
            {
                NewVersionDetails = details;
                _versionUpdateAvailableSubject.OnNext(new VersionUpdateAvailable(NewVersionDetails));
            }
            return details;
        }

        private bool NewerVersionAvailable(VersionDetails? details)
        {
            var currentApplicationVersion = SystemInfo.Current.ApplicationVersion;
            // Example: reported "5.2.0" against running 5.1.3 gives true; a null, missing or
            // unparsable version makes TryParse fail and gives false.
            var parsed = Version.TryParse(details?.Version, out var newApplicationVersion);
            return parsed && newApplicationVersion > currentApplicationVersion;
        }

    }
}
