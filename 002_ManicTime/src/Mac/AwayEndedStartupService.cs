/*
 * Shows an away window whenever the tracker reports that a period of absence has ended, but only
 * when the coming-from-away notification setting is on and a timeline with the tags schema type
 * exists. StartAsync subscribes to the publisher's away-ended stream before starting the
 * publisher, so events raised as soon as it starts reach the handler, and StopAsync stops the
 * publisher and releases the subscription. The settings and timeline checks run on the thread the
 * stream calls back on, and all window work is posted to the captured synchronization context. At
 * most one controller is kept at a time: a later event updates the open window with the new times,
 * and closing the window disposes and clears it so the next event builds a fresh one.
 */
using ManicTime.Client.Settings;
using ManicTime.Client.Tracker.AwayEndedPublishing;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Timelines;

namespace ManicTime.Mac
{
    public class AwayEndedStartupService : IStartupService
    {
        private readonly AwayEndedPublisher _awayEndedPublisher;
        private readonly Func<AwayWindowController> _awayWindowControllerFunc;
        private readonly SynchronizationContext _synchronizationContext;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly ITimelineService _timelineService;

        #region Run fields

        /// <summary>
        /// Non-null only while an away window is open; it is read and written only inside posted
        /// callbacks and the window close handler.
        /// </summary>
        private AwayWindowController _awayWindowController;
        
        private IDisposable _awayEndedSubscription;

        #endregion

        #region Construct

        public AwayEndedStartupService(AwayEndedPublisher awayEndedPublisher, Func<AwayWindowController> awayWindowControllerFunc, SynchronizationContext synchronizationContext, GlobalAppSettings globalAppSettings, ITimelineService timelineService)
        {
            _awayEndedPublisher = awayEndedPublisher;
            _awayWindowControllerFunc = awayWindowControllerFunc;
            _synchronizationContext = synchronizationContext;
            _globalAppSettings = globalAppSettings;
            _timelineService = timelineService;
        }

        #endregion

        #region Run

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            _awayEndedSubscription = _awayEndedPublisher.ObserveAwayEnded().Subscribe(async awayEnded =>
            {
                // The nullable setting is compared with true, so an unset value counts as off. The
                // timeline lookup ignores the start token and does not need to resume on the
                // caller's context, because the window work is posted separately; with no tags
                // timeline no window is shown.
                if (_globalAppSettings.GetSnapshot().GetPrivacyAndNotificationsComingFromAwayNotification() == true && (await _timelineService.GetTimelinesAsync(CancellationToken.None).ConfigureAwait(false)).FirstOrDefault(st => st.Schema.Type.Name == "ManicTime/Tags") is not null)
                {
                    // Post queues the lambda without waiting, and each lambda captures its own
                    // awayEnded, so every event carries its own start and end times.
                    _synchronizationContext.Post(_ =>
                    {
                        if (_awayWindowController == null)
                        {
                            _awayWindowController = _awayWindowControllerFunc();
                            _awayWindowController.Initialize(awayEnded.StartTime, awayEnded.EndTime);
                            // The close handler is attached only when a controller is created, so
                            // a reused controller is never subscribed twice.
                            _awayWindowController.Window.WillClose += Window_WillClose;
                        }
                        else
                        {
                            _awayWindowController.Update(awayEnded.StartTime, awayEnded.EndTime);
                        }

                        // Runs for both new and reused controllers, so a window already open
                        // behind others is brought forward with the updated times.
                        WindowHelper.OpenTopWindow(_awayWindowController);
                    }, null);
                }
            });

            // Started only after the subscription exists.
            _awayEndedPublisher.Start();

            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _awayEndedPublisher.Stop();
            _awayEndedSubscription.Dispose();

            return Task.FromResult(true);
        }

        private void Window_WillClose(object sender, EventArgs e)
        {
            // Unhooks before disposing so the disposed window holds no reference back to this
            // service; nulling the field makes the next away-ended event create a new controller.
            _awayWindowController.Window.WillClose -= Window_WillClose;

            _awayWindowController.Dispose();
            _awayWindowController = null;
        }

        #endregion
    }
}
