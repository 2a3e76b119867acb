using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ManicTime.Client.Licensing;
using ManicTime.Client.Tracker.AwayEndedPublishing;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using ManicTime.Client.Tracker.LocalStoreWriting;
using ManicTime.Client.Tracker.ScheduledTracking;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace ManicTime.Client.Tracker.EventTracking
{
    /// <summary>
    /// What the platform sees at each poll becomes activities. While the front application (and the document a
    /// plug-in finds in it) stays, its activities go on; a switch ends them and starts new ones. Being active is
    /// recorded on the computer usage timeline. Idle for "tracking.awayWhenInactiveFor" minutes is away: the
    /// activities end at the last input, and when the user is back the away period goes to the AwayEndedPublisher.
    /// Off the record, and while the licence status is not valid, the activities end and nothing is recorded.
    /// </summary>
    public class ActivityTracker
    {
        private const string Active = "Active";

        private readonly object _sync = new();
        private readonly ILocalStoreWriter _localStoreWriter;
        private readonly ServiceRegistry _plugins;
        private readonly OffTheRecordStateUpdater _offTheRecordStateUpdater;
        private readonly AwayEndedPublisher _awayEndedPublisher;
        private readonly GlobalAppSettings _appSettings;
        private readonly IObserver<DocumentInfo> _documentStarted;
        private readonly IObservableLicenseStatus _licenseStatus;
        /// <summary>Retrievers whose "no document" answer is cached for the front process.</summary>
        private readonly HashSet<IDocumentRetreiver> _noDocument = new();
        private int? _processId;
        private TrackedActivity _computerUsage;
        private TrackedActivity _application;
        private TrackedActivity _document;
        private DateTimeOffset? _awaySince;

        public ActivityTracker(ILocalStoreWriter localStoreWriter, ServiceRegistry plugins, OffTheRecordStateUpdater offTheRecordStateUpdater,
            AwayEndedPublisher awayEndedPublisher, GlobalAppSettings appSettings, IObserver<DocumentInfo> documentStarted, IObservableLicenseStatus licenseStatus)
        {
            _licenseStatus = licenseStatus;
            _documentStarted = documentStarted;
            _localStoreWriter = localStoreWriter;
            _plugins = plugins;
            _offTheRecordStateUpdater = offTheRecordStateUpdater;
            _awayEndedPublisher = awayEndedPublisher;
            _appSettings = appSettings;
        }

        /// <summary>One poll: the front process and how long the user has been idle, at <paramref name="now"/>.</summary>
        public void Track(ActiveProcess process, TimeSpan idleTime, DateTimeOffset now)
        {
            lock (_sync)
            {
                if (_offTheRecordStateUpdater.IsOffTheRecord || !_licenseStatus.LicenseStatus.IsValid())
                {
                    CloseAll(now);
                    _awaySince = null;
                    return;
                }

                var lastInput = now - idleTime;
                var snapshot = _appSettings.GetSnapshot();
                if (idleTime >= TimeSpan.FromMinutes(snapshot.Get<int>("tracking.awayWhenInactiveFor")))
                {
                    if (_awaySince == null)
                    {
                        _awaySince = lastInput;
                        CloseAll(lastInput);
                    }
                    return;
                }

                if (_awaySince is { } awaySince)
                {
                    _awaySince = null;
                    _awayEndedPublisher.Publish(awaySince, lastInput);
                }

                Continue(ref _computerUsage, ChangeLogSchemas.ComputerUsage, Active, Active, now);
                if (process.Id != _processId)
                {
                    _processId = process.Id;
                    _noDocument.Clear();
                }

                if (_plugins.GetServices<IApplicationStatusProvider>().Any(p => Ask(() => p.GetApplicationStatus(process, IntPtr.Zero)) == ApplicationStatus.Private))
                {
                    Close(ref _application, now);
                    Close(ref _document, now);
                    return;
                }

                var document = GetDocument(process, snapshot.Get<bool>("plugins.cacheEnabled"));
                Continue(ref _application, ChangeLogSchemas.Application, document?.Title ?? process.Name, process.Name, now);
                if (document == null)
                    Close(ref _document, now);
                else
                {
                    var previous = _document;
                    Continue(ref _document, ChangeLogSchemas.Document, document.Title ?? document.DocumentName, document.DocumentGroupName ?? document.DocumentName, now);
                    if (_document != previous)
                        _documentStarted.OnNext(document);
                }
            }
        }

        /// <summary>Writes the open activities as far as the last poll.</summary>
        public void Flush()
        {
            lock (_sync)
            {
                foreach (var activity in new[] { _computerUsage, _application, _document }.Where(a => a != null))
                    Write(activity);
            }
        }

        /// <summary>Ends the open activities.</summary>
        public void Stop(DateTimeOffset now)
        {
            lock (_sync)
                CloseAll(now);
        }

        /// <summary>
        /// The first document that the plug-ins' retrievers find, asked in their CallOrder. With "plugins.cacheEnabled",
        /// a retriever with CacheNonDocumentResult that found none is not asked again while the process stays in front.
        /// </summary>
        private DocumentInfo GetDocument(ActiveProcess process, bool cacheEnabled)
        {
            var application = new ApplicationInfo { ProcessId = process.Id, ProcessName = process.Name };
            foreach (var retriever in _plugins.GetServices<IDocumentRetreiver>().OrderBy(r => Options(r)?.CallOrder ?? 0))
            {
                if (_noDocument.Contains(retriever))
                    continue;
                if (Ask(() => retriever.GetDocument(application)) is { } document)
                    return document;
                if (cacheEnabled && Options(retriever)?.DocumentCacheOption == DocumentCacheOption.CacheNonDocumentResult)
                    _noDocument.Add(retriever);
            }
            return null;
        }

        private static DocumentRetreiverAttribute Options(IDocumentRetreiver retriever) => retriever.GetType().GetCustomAttribute<DocumentRetreiverAttribute>();

        /// <summary>A plug-in that fails has no answer.</summary>
        private static T Ask<T>(Func<T> ask)
        {
            try
            {
                return ask();
            }
            catch (Exception exception)
            {
                ApplicationLog.WriteError(exception);
                return default;
            }
        }

        private void Continue(ref TrackedActivity current, ChangeLogSchema schema, string name, string groupName, DateTimeOffset now)
        {
            if (current != null && current.Name == name && current.GroupName == groupName)
            {
                current.End = now;
                return;
            }

            Close(ref current, now);
            current = new TrackedActivity(schema.Type.Name, name, groupName, now);
            Write(current);
        }

        private void CloseAll(DateTimeOffset end)
        {
            Close(ref _computerUsage, end);
            Close(ref _application, end);
            Close(ref _document, end);
        }

        private void Close(ref TrackedActivity current, DateTimeOffset end)
        {
            if (current == null)
                return;
            current.End = end < current.Start ? current.Start : end;
            Write(current);
            current = null;
        }

        private void Write(TrackedActivity activity)
        {
            try
            {
                _localStoreWriter.Write(activity);
            }
            catch (Exception exception)
            {
                ApplicationLog.WriteError(exception);
            }
        }
    }
}
