using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

namespace ManicTime.Client.Synchronization
{
    public enum SynchronizationStatusChangeType
    {
        Started,
        Completed,
        Failed
    }

    /// <summary>One entity (a timeline) started, completed or failed to synchronize.</summary>
    public class SynchronizationStatusChanged
    {
        public SynchronizationStatusChanged(string entityKey, object entityType, SynchronizationStatusChangeType changeType, Exception exception = null)
        {
            EntityKey = entityKey;
            EntityType = entityType;
            ChangeType = changeType;
            Exception = exception;
        }

        public string EntityKey { get; }

        public object EntityType { get; }

        public SynchronizationStatusChangeType ChangeType { get; }

        public Exception Exception { get; }
    }

    /// <summary>Synchronizes the timelines with the configured server.</summary>
    public class ServerSynchronizationService
    {
        private readonly Subject<SynchronizationStatusChanged> _statusChanged = new Subject<SynchronizationStatusChanged>();

        public IObservable<SynchronizationStatusChanged> Observe() => _statusChanged;

        public Task WaitForSynchronizationToCompleteAsync(TimeSpan timeout, CancellationToken cancellationToken)
            => throw new NotImplementedException(Issues.Server);
    }
}
