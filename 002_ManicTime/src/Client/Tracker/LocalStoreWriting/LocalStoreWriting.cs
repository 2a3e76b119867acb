using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Tracker.LocalStoreWriting
{
    public class LocalStoreWritingModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<LocalStoreWriter>().As<ILocalStoreWriter>().SingleInstance();
        }
    }

    /// <summary>Writes what the tracker records into the local store.</summary>
    public interface ILocalStoreWriter
    {
    }

    public class LocalStoreWriter : ILocalStoreWriter
    {
    }

    /// <summary>Moves what the tracker has recorded into the local store, regularly and on demand.</summary>
    public class TrackerFlushScheduler : IStartupService
    {
        /// <summary>Flushes now, the activity still running included when asked, waiting at most the timeout.</summary>
        public Task FlushNowAsync(TimeSpan timeout, bool includeCurrentActivity, CancellationToken cancellationToken)
            => throw new NotImplementedException("Local store, tracking with the plug-ins, off the record, the away window, export to CSV");

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            ApplicationLog.WriteInfo($"{nameof(TrackerFlushScheduler)}: not implemented yet");
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
