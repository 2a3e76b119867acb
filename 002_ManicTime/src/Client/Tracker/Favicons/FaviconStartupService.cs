using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Tracker.Favicons
{
    /// <summary>
    /// Keeps the favicon of each web site whose document the tracker records: fetched once from the site,
    /// stored in the data folder's Favicons folder as &lt;host&gt;.ico.
    /// </summary>
    public class FaviconStartupService : IStartupService
    {
        private readonly IObservable<DocumentInfo> _documentStarted;
        private readonly GlobalAppSettings _appSettings;
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Hosts compare case-insensitively, so "Example.com" and "example.com" share one fetch and
        /// one file.
        /// </summary>
        private readonly HashSet<string> _hosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private IDisposable _subscription;

        public FaviconStartupService(IObservable<DocumentInfo> documentStarted, GlobalAppSettings appSettings, IHttpClientFactory httpClientFactory)
        {
            _documentStarted = documentStarted;
            _appSettings = appSettings;
            _httpClientFactory = httpClientFactory;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            _subscription = _documentStarted.SafeSubscribe(document =>
            {
                // Only web-site documents whose name parses as an absolute URI are looked at; any
                // other name is ignored silently.
                if (document.DocumentType == "ManicTime/WebSites" && Uri.TryCreate(document.DocumentName, UriKind.Absolute, out var url))
                    FetchAsync(url).Forget();
            });
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _subscription?.Dispose();
            return Task.CompletedTask;
        }

        private async Task FetchAsync(Uri url)
        {
            var path = Path.Combine(_appSettings.GetSnapshot().DataDir(), "Favicons", url.Host + ".ico");
            // Documents can start on several threads; the lock makes the check and the Add one
            // step, so one host is fetched at most once.
            lock (_hosts)
            {
                // A host stays in the set even when its fetch fails, so it is not retried until
                // the next run; a file from an earlier run skips the request.
                if (!_hosts.Add(url.Host) || File.Exists(path))
                    return;
            }
            try
            {
                var icon = await _httpClientFactory.CreateClient().GetByteArrayAsync(new Uri(url, "/favicon.ico")).ConfigureAwait(false);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                await File.WriteAllBytesAsync(path, icon).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                ApplicationLog.WriteInfo($"No favicon for {url.Host}: {ex.Message}");
            }
        }
    }
}
