using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.TagCombinations.ServerTagCombinations
{
    public enum ServerTagCombinationListSynchronizationStatusChangeType
    {
        Started,
        Completed,
        Failed
    }

    /// <summary>Published on the event hub while the server's tag combination lists are fetched.</summary>
    public class ServerTagCombinationListSynchronizationStatusChanged
    {
        public ServerTagCombinationListSynchronizationStatusChanged(ServerTagCombinationListSynchronizationStatusChangeType changeType, Exception exception = null)
        {
            ChangeType = changeType;
            Exception = exception;
        }

        public ServerTagCombinationListSynchronizationStatusChangeType ChangeType { get; }

        public Exception Exception { get; }
    }

    /// <summary>Schedules fetching the server's tag combination lists.</summary>
    public class ServerTagCombinationListSynchronizationScheduler
    {
        public void Schedule(TimeSpan delay) => throw new NotImplementedException(Issues.Server);
    }

    public class ServerTagCombinationListSynchronizationSchedulerStartupService : IStartupService
    {
        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            ApplicationLog.WriteInfo($"{nameof(ServerTagCombinationListSynchronizationSchedulerStartupService)}: not implemented yet");
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
