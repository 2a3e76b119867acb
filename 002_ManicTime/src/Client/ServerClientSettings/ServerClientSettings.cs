using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Licensing;
using ManicTime.Client.Synchronization;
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

    /// <summary>The client settings the server hands out, as a read-only settings source.</summary>
    public class ServerClientSettingsSource : IDynamicSettingsSource
    {
        private readonly Subject<IReadOnlyList<ScopedDynamicSettings>> _changed = new Subject<IReadOnlyList<ScopedDynamicSettings>>();
        private readonly ILR _lr;
        private readonly GlobalAppSettings _appSettings;

        public ServerClientSettingsSource(ILR lr, GlobalAppSettings appSettings)
        {
            _lr = lr;
            _appSettings = appSettings;
        }

        public IReadOnlyList<ScopedDynamicSettings> Settings { get; } = Array.Empty<ScopedDynamicSettings>();

        public IDisposable Subscribe(IObserver<IReadOnlyList<ScopedDynamicSettings>> observer) => _changed.Subscribe(observer);

        public void Dispose() => _changed.Dispose();
    }

    /// <summary>Fetches the client settings of a server (null: the configured one) and keeps them.</summary>
    public class ServerClientSettingsService
    {
        /// <exception cref="Oblatix.ManicTime.Shared.Http.HttpStatusCodeException">The server did not answer with success.</exception>
        public Task UpdateClientSettings(SettingsServer server, CancellationToken cancellationToken)
            => throw new NotImplementedException(Issues.Server);
    }

    public class InitializeServerClientSettingsStartupService : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            ApplicationLog.WriteInfo($"{nameof(InitializeServerClientSettingsStartupService)}: not implemented yet");
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    public class InitializeServerClientSettingsEtagCacheAndServiceStartupService : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            ApplicationLog.WriteInfo($"{nameof(InitializeServerClientSettingsEtagCacheAndServiceStartupService)}: not implemented yet");
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
