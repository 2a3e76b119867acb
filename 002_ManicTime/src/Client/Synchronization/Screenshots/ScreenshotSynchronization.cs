using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Synchronization.ServerClient;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.Screenshots.Storage.Store;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Synchronization.Screenshots
{
    public enum ScreenshotSynchronizationExceptionStatus
    {
        ServerUnreachable,
        InvalidCredentials
    }

    /// <summary>
    /// ExceptionStatus lets callers tell an unreachable server from refused credentials without
    /// reading the message.
    /// </summary>
    public class ScreenshotSynchronizationException : Exception
    {
        public ScreenshotSynchronizationException(ScreenshotSynchronizationExceptionStatus exceptionStatus, string message, Exception innerException = null)
            : base(message, innerException)
        {
            ExceptionStatus = exceptionStatus;
        }

        public ScreenshotSynchronizationExceptionStatus ExceptionStatus { get; }
    }

    /// <summary>
    /// Sends the local screenshots that the server does not have yet, named by their path in the local folder; with
    /// "tracking.screenshots.deleteAfterSync", a screenshot's local file is deleted once the server has it.
    /// </summary>
    public class ScreenshotSynchronization
    {
        private readonly ScreenshotStore _screenshotStore;
        private readonly ServerApiClient _serverApiClient;
        private readonly GlobalAppSettings _appSettings;

        public ScreenshotSynchronization(ScreenshotStore screenshotStore, ServerApiClient serverApiClient, GlobalAppSettings appSettings)
        {
            _screenshotStore = screenshotStore;
            _serverApiClient = serverApiClient;
            _appSettings = appSettings;
        }

        public async Task SynchronizeAsync(SettingsServer server, CancellationToken cancellationToken)
        {
            var root = _screenshotStore.GetRootDirectory();
            // Without the root folder there is nothing to send or delete.
            if (!Directory.Exists(root))
                return;
            try
            {
                var deleteAfterSync = _appSettings.GetSnapshot().Get<bool>("tracking.screenshots.deleteAfterSync");
                // The server's names are fetched once per call and kept in a set, so each file's
                // check is a lookup.
                var sent = (await _serverApiClient.GetScreenshotNamesAsync(server, cancellationToken).ConfigureAwait(false)).ToHashSet();
                foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories))
                {
                    // A name is the path below the root with separators turned into '_':
                    // "a/b/c.jpg" becomes "a_b_c.jpg" where the separator is '/'.
                    var name = Path.GetRelativePath(root, file).Replace(Path.DirectorySeparatorChar, '_');
                    if (!sent.Contains(name))
                        await _serverApiClient.SendScreenshotAsync(server, name, await File.ReadAllBytesAsync(file, cancellationToken).ConfigureAwait(false), cancellationToken).ConfigureAwait(false);
                    // Runs after the send completes, or when the server already had the file, so
                    // only files the server holds are deleted.
                    if (deleteAfterSync)
                        File.Delete(file);
                }
            }
            catch (HttpRequestException e)
            {
                // An HTTP failure mid-loop ends the call. Files sent before it stay sent and are
                // skipped next time through the server's list. Other errors, such as file access,
                // pass through unwrapped.
                throw new ScreenshotSynchronizationException(ScreenshotSynchronizationExceptionStatus.ServerUnreachable, "The server could not be reached to send the screenshots.", e);
            }
            catch (HttpStatusCodeException e) when (e.StatusCode == HttpStatusCode.Unauthorized)
            {
                throw new ScreenshotSynchronizationException(ScreenshotSynchronizationExceptionStatus.InvalidCredentials, "The server refused the credentials for the screenshots.", e);
            }
        }
    }

    /// <summary>Sending screenshots needs no set-up: each synchronization round sends them when the server publishes screenshots.</summary>
    public class ScreenshotSynchronizationConfigurationService : IStartupService
    {
        /// <summary>
        /// Always succeeds.
        /// </summary>
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken) => Task.FromResult(StartupServiceStartResult.Success);

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
