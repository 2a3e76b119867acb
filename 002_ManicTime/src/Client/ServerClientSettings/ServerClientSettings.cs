using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Licensing;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Synchronization.ServerClient;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.ServerClientSettings
{
    /// <summary>Gets the client settings from the server; the platform decides what happens when that fails.</summary>
    public interface IServerClientSettingsInitializer
    {
        /// <summary>False only when the settings are required and could not be got.</summary>
        Task<bool> InitializeServerClientSettingsAsync(bool serverSettingsForced, CancellationToken cancellationToken);
    }

    /// <summary>
    /// The client settings the server hands out (kept in the user's settings as "serverClientSettings"), as a
    /// read-only settings source, so that they win over the user's own values.
    /// </summary>
    public class ServerClientSettingsSource : IDynamicSettingsSource
    {
        [ThreadStatic]
        private static bool _reading;

        private readonly Subject<IReadOnlyList<ScopedDynamicSettings>> _changed = new Subject<IReadOnlyList<ScopedDynamicSettings>>();
        private readonly GlobalAppSettings _appSettings;

        public ServerClientSettingsSource(ILR lr, GlobalAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        /// <summary>Read from a snapshot built without this source (the settings ask it while they build one).</summary>
        public IReadOnlyList<ScopedDynamicSettings> Settings
        {
            get
            {
                if (_reading)
                    return ScopedDynamicSettings.GlobalList(new DynamicSettings());
                _reading = true;
                try
                {
                    return ScopedDynamicSettings.GlobalList(new DynamicSettings(_appSettings.GetSnapshot().Get(ServerClientSettingsService.SettingsKey)?.ToString()));
                }
                finally
                {
                    _reading = false;
                }
            }
        }

        public IDisposable Subscribe(IObserver<IReadOnlyList<ScopedDynamicSettings>> observer) => _changed.Subscribe(observer);

        public void Dispose() => _changed.Dispose();
    }

    /// <summary>Fetches the client settings of a server (null: the configured one) and keeps them.</summary>
    public class ServerClientSettingsService
    {
        public const string SettingsKey = "serverClientSettings";

        private readonly GlobalAppSettings _appSettings;
        private readonly ServerApiClient _serverApiClient;
        private (string Url, string ETag) _lastAnswer;

        public ServerClientSettingsService(GlobalAppSettings appSettings, ServerApiClient serverApiClient)
        {
            _appSettings = appSettings;
            _serverApiClient = serverApiClient;
        }

        /// <summary>Asks with the ETag of the server's last answer; nothing changes when the settings have not.</summary>
        /// <exception cref="Oblatix.ManicTime.Shared.Http.HttpStatusCodeException">The server did not answer with success.</exception>
        public async Task UpdateClientSettings(SettingsServer server, CancellationToken cancellationToken)
        {
            server ??= _appSettings.GetSnapshot().GetServer();
            if (server == null)
                return;
            var (settings, etag) = await _serverApiClient.GetClientSettingsAsync(server, _lastAnswer.Url == server.Url ? _lastAnswer.ETag : null, cancellationToken).ConfigureAwait(false);
            if (settings == null)
                return;
            using (var updater = await _appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false))
            {
                updater.Update(SettingsKey, settings, UpdateOptions.CreateIfMissing);
                await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
            }
            _lastAnswer = (server.Url, etag);
        }
    }

    /// <summary>Gets the configured server's client settings at the start; a deployment that sets the server requires them.</summary>
    public class InitializeServerClientSettingsStartupService : IStartupService
    {
        private readonly GlobalAppSettings _appSettings;
        private readonly IServerClientSettingsInitializer _initializer;

        public InitializeServerClientSettingsStartupService(GlobalAppSettings appSettings, IServerClientSettingsInitializer initializer)
        {
            _appSettings = appSettings;
            _initializer = initializer;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var snapshot = _appSettings.GetSnapshot();
            if (snapshot.GetServer() == null)
                return StartupServiceStartResult.Success;
            return await _initializer.InitializeServerClientSettingsAsync(!snapshot.CanUpdate("server"), cancellationToken).ConfigureAwait(false)
                ? StartupServiceStartResult.Success
                : StartupServiceStartResult.Failure;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    /// <summary>Keeps the server's client settings current: asks for them every hour, with the ETag of the last answer.</summary>
    public class InitializeServerClientSettingsEtagCacheAndServiceStartupService : IStartupService
    {
        private readonly ServerClientSettingsService _serverClientSettingsService;
        private IDisposable _subscription;

        public InitializeServerClientSettingsEtagCacheAndServiceStartupService(ServerClientSettingsService serverClientSettingsService)
        {
            _serverClientSettingsService = serverClientSettingsService;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            _subscription = Observable.Interval(TimeSpan.FromHours(1)).Subscribe(_ => UpdateAsync().Forget());
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _subscription?.Dispose();
            return Task.CompletedTask;
        }

        private async Task UpdateAsync()
        {
            try
            {
                await _serverClientSettingsService.UpdateClientSettings(null, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                ApplicationLog.WriteError($"Updating the server's client settings failed: {e.Message}");
            }
        }
    }
}
