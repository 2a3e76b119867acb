/*
 * Tracks the state of server synchronization from two event streams, for timelines and for the tag
 * combination list, both subscribed in StartAsync and disposed in StopAsync. Timeline events are
 * grouped into rounds: a round starts when the first timeline starts while none is in progress,
 * and ends when the last one in progress completes or fails. At round end, the failures recorded
 * during the round are filtered and turned into LastSynchronizationError or a new
 * LastSuccessfullSync time. Tag list events simply set the tag list flag, error and time. Both
 * handlers take the same lock, so one event is applied at a time.
 */
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ManicTime.Client.Synchronization;
using ManicTime.Client.ServerCommunication.V3;
using Oblatix.ManicTime.Shared;
using ManicTime.Client.Synchronization.Screenshots;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;
using ManicTime.Client.TagCombinations.ServerTagCombinations;

namespace ManicTime.Mac
{
    public class LastSynchronizationService :
        IStartupService
    {
        /// <summary>
        /// UTC time at which the last timeline round ended with no counted errors;
        /// default(DateTime) until the first such round.
        /// </summary>
        public DateTime LastSuccessfullSync { get; private set; }
        /// <summary>
        /// Null after a clean round; otherwise the first counted error that is an
        /// ErrorCodeException with a non-null code, or else an AggregateException of all counted
        /// errors.
        /// </summary>
        public Exception? LastSynchronizationError { get; private set; }
        public bool IsTimelinesSyncing { get; private set; }

        public bool IsTagListSyncing { get; private set; }

        public DateTime LastTagListSuccessfullSync { get; private set; }
        public Exception? LastTagListSynchronizationError { get; private set; }

        /// <summary>
        /// Shared by both handlers so the in-progress set, the error dictionary and the public
        /// properties change under one event at a time.
        /// </summary>
        private object _updateProgressLock = new();
        /// <summary>
        /// Names with a Started event but no Completed or Failed yet; becoming non-empty starts a
        /// round and becoming empty again ends it.
        /// </summary>
        private HashSet<string> _timelineSynchronizationsInProgress = new HashSet<string>();
        private ServerSynchronizationService _serverSynchronizationService;
        private IDisposable? _timelineSynchronizationSubscription;
        private IDisposable? _serverTagCombinationListSynchronizationStatusChangedSubscription;
        /// <summary>
        /// Latest recorded failure per timeline name in the current round; cleared when a new round
        /// starts.
        /// </summary>
        private readonly Dictionary<string, Exception> _exceptionsPerTimeline = new Dictionary<string, Exception>();

        private IObservable<ServerTagCombinationListSynchronizationStatusChanged> _serverTagCombinationListSynchronizationStatusChanged;
        public LastSynchronizationService(
                ServerSynchronizationService serverSynchronizationService,
                IObservable<ServerTagCombinationListSynchronizationStatusChanged> serverTagCombinationListSynchronizationStatusChanged)
        {
            _serverSynchronizationService = serverSynchronizationService;
            _serverTagCombinationListSynchronizationStatusChanged = serverTagCombinationListSynchronizationStatusChanged;
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            _timelineSynchronizationSubscription =
                _serverSynchronizationService
                .Observe()
                .Subscribe(OnTimelineSynchronizationStatusChanged);
            _serverTagCombinationListSynchronizationStatusChangedSubscription = _serverTagCombinationListSynchronizationStatusChanged.Subscribe(OnServerTagCombinationListSynchronizationStatusChangedEvent);
            return Task.FromResult(StartupServiceStartResult.Ok);
        }

        private void OnServerTagCombinationListSynchronizationStatusChangedEvent(ServerTagCombinationListSynchronizationStatusChanged args)
        {
            lock (_updateProgressLock)
            {
                // Started clears the previous error, so a Completed that follows leaves it null;
                // change types not listed leave the state unchanged.
                switch (args.ChangeType)
                {
                    case ServerTagCombinationListSynchronizationStatusChangeType.Started:
                        IsTagListSyncing = true;
                        LastTagListSynchronizationError = null;
                        break;
                    case ServerTagCombinationListSynchronizationStatusChangeType.Completed:
                        IsTagListSyncing = false;
                        LastTagListSuccessfullSync = DateTime.UtcNow;
                        break;
                    case ServerTagCombinationListSynchronizationStatusChangeType.Failed:
                        IsTagListSyncing = false;
                        LastTagListSynchronizationError = args.Exception;
                        break;
                }
            }
        }
        private void OnTimelineSynchronizationStatusChanged(SynchronizationStatusChanged args)
        {
            lock (_updateProgressLock)
            {
                try
                {
                    // Without an EntityKey, the name of the runtime type of the EntityType value
                    // is used, so all keyless events with the same kind of value share one entry.
                    var name = args.EntityKey ?? args.EntityType.GetType().Name;
                    switch (args.ChangeType)
                    {
                        case SynchronizationStatusChangeType.Started:
                            // Example: Started A begins a round (errors cleared), Started B,
                            // Completed A leaves {B}, Failed B records B's error and empties the
                            // set, ending the round with that error. A repeated Started for a name
                            // already in the set adds nothing.
                            if (!_timelineSynchronizationsInProgress.Any())
                            {
                                OnSynchronizationProgressStarted();
                            }
                            _timelineSynchronizationsInProgress.Add(name);
                            break;
                        case SynchronizationStatusChangeType.Completed:
                            // Only a name that was in progress can end the round, so a duplicate
                            // Completed does not close it a second time.
                            if (_timelineSynchronizationsInProgress.Remove(name))
                            {
                                if (!_timelineSynchronizationsInProgress.Any())
                                {
                                    OnSynchronizationProgressCompleted();
                                }
                            }
                            break;
                        case SynchronizationStatusChangeType.Failed:
                            // A Tag timeline failure from a server that does not support this
                            // version is not recorded. Every other failure is, the latest one
                            // for a name.
                            if(!(name == ChangeLogSchemas.Tag.Type.Name) || !(args.Exception?.InnerException is ServerVersionNotSupportedException))
                                _exceptionsPerTimeline[name] = args.Exception;

                            // A failure ends the name's progress just like a completion; its error
                            // is judged when the round ends.
                            if (_timelineSynchronizationsInProgress.Remove(name))
                            {
                                if (!_timelineSynchronizationsInProgress.Any())
                                {
                                    OnSynchronizationProgressCompleted();
                                }
                            }
                            break;
                    }
                }
                catch (Exception e)
                {
                    // After logging, the round is still closed so IsTimelinesSyncing is reset.
                    ApplicationLog.WriteError(e);
                    OnSynchronizationProgressCompleted();
                }
            }
        }

        private void OnSynchronizationProgressStarted()
        {
            _exceptionsPerTimeline.Clear();
            IsTimelinesSyncing = true;
        }

        private void OnSynchronizationProgressCompleted()
        {
            // Screenshot synchronization errors for an unreachable server or invalid credentials
            // are not counted; every other recorded error is.
            var errors = _exceptionsPerTimeline.Values
                .Where(ex =>
                {
                    if (ex is ScreenshotSynchronizationException sve)
                    {
                        if (sve.ExceptionStatus == ScreenshotSynchronizationExceptionStatus.ServerUnreachable)
                        {
                            return false;
                        }
                        if (sve.ExceptionStatus == ScreenshotSynchronizationExceptionStatus.InvalidCredentials)
                        {
                            return false;
                        }
                    }
                    return true;
                })
                .ToArray();
            // Example: a round whose only error is a screenshot ServerUnreachable counts as a
            // success and updates LastSuccessfullSync.
            if (!errors.Any())
            {
                LastSynchronizationError = null;
                LastSuccessfullSync = DateTime.UtcNow;
            }
            else
            {
                // Example: errors [an IOException, an ErrorCodeException with a code] report the
                // ErrorCodeException alone; if none carries a code, all are wrapped together.
                var first = errors
                    .FirstOrDefault(e => e is ErrorCodeException ece && ece.ErrorCode != null);
                LastSynchronizationError = first ?? new AggregateException(errors);
            }
            IsTimelinesSyncing = false;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _timelineSynchronizationSubscription.Dispose();
            _serverTagCombinationListSynchronizationStatusChangedSubscription.Dispose();
            return Task.FromResult(true);
        }
    }
}
