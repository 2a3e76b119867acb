using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Licensing
{
    public class LicensingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<LicenseReader>().As<ILR>();
            builder.RegisterType<LicenseUpdater>().AsSelf().As<ILU>();
            builder.RegisterType<ObservableLicenseStatus>().AsSelf().As<IObservableLicenseStatus>().SingleInstance();
        }
    }

    public static class LicensingStartupServiceRegistryExtensions
    {
        /// <summary>The licence status is checked after the server settings, which may hold the licence.</summary>
        public static IStartupServiceRegistry AddClientLicenseServices(this IStartupServiceRegistry startupServiceRegistry)
            => startupServiceRegistry.Add<LicenseStatusStartupService>();
    }

    /// <summary>Checks the licence at start, so that its status is known before anything asks for it.</summary>
    public class LicenseStatusStartupService : IStartupService
    {
        private readonly ObservableLicenseStatus _licenseStatus;

        public LicenseStatusStartupService(ObservableLicenseStatus licenseStatus)
        {
            _licenseStatus = licenseStatus;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            await _licenseStatus.RefreshAsync(cancellationToken);
            return StartupServiceStartResult.Success;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    /// <summary>
    /// Starts the trial of a trial licence that has not started yet (one a deployment file sets), and keeps its
    /// days counted: every hour it records that the trial runs and checks the licence again.
    /// </summary>
    public class TrialStartupService : IStartupService
    {
        private readonly ILR _lr;
        private readonly Trial _trial;
        private readonly ObservableLicenseStatus _licenseStatus;
        private IDisposable _timer;

        public TrialStartupService(ILR lr, Trial trial, ObservableLicenseStatus licenseStatus)
        {
            _lr = lr;
            _trial = trial;
            _licenseStatus = licenseStatus;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            if (_lr.Get()?.LicenseType == LicenseType.Trial)
                _trial.Begin();
            _trial.KeepCounted();
            _timer = Observable.Interval(TimeSpan.FromHours(1)).SafeSubscribe(_ =>
            {
                _trial.KeepCounted();
                _licenseStatus.RefreshAsync(CancellationToken.None).Forget();
            });
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _timer?.Dispose();
            return Task.CompletedTask;
        }
    }

    /// <summary>Looks for a legacy licence file. The file is never decoded, so it licenses nothing.</summary>
    public class LLStartupService : IStartupService
    {
        private readonly ILLProvider _llProvider;

        public LLStartupService(ILLProvider llProvider)
        {
            _llProvider = llProvider;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            var (_, path, backupPath) = _llProvider.GetLLData();
            foreach (var file in new[] { path, backupPath }.Where(File.Exists))
                ApplicationLog.WriteInfo($"A legacy license file was found and is not used: {file}");
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
