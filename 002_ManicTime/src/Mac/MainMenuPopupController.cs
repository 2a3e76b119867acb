/*
 * Drives the menu popup. On each appearance it rebuilds the server status area, the version button
 * and the license-dependent menu items, subscribes to off-the-record and version-update streams,
 * and lays a click overlay over the off-the-record pop-up button; on disappearance it releases the
 * subscriptions and the overlay. UI changes go through the injected synchronization context,
 * either with Send or by observing on it. Menu actions open windows or the configuration wizard,
 * change off-the-record schedules or resume away notifications, then call the close callback. That
 * callback comes from Initialize and must be set before the view appears, because the lazily built
 * child controllers capture it.
 */
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using AppKit;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DayStartShifting;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Time;
using Foundation;
using ManicTime.Mac.Windows;
using ManicTime.Client.Away.SuspendAwayNotification;
using ManicTime.Client.Licensing;
using ManicTime.Client.Settings;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Tracker.ScheduledTracking;
using ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.ManualOffTheRecord;
using ManicTime.Client.Tracker.ScheduledTracking.OffTheRecordControllers.TimeLimitedOffTheRecord;
using ManicTime.Mac.ConfigurationWizard;
using ManicTime.Mac.StartupServices.VersionCheck;



namespace ManicTime.Mac;

[Register ("MainMenuPopupController")]
internal partial class MainMenuPopupController
    : NSViewController
{
    /// <summary>
    /// Null until the first assignment, so the first status set always passes the setter's equality
    /// check and raises OnStatusChanged.
    /// </summary>
    private ApplicationStatus? _status;
    private readonly SynchronizationContext _synchronizationContext;
    /// <summary>
    /// Set by OnVersionUpdateAvailable when a newer version is found and never cleared in this
    /// class; OnVersionButtonClick reads it.
    /// </summary>
    private bool _isNewVersionAvailable;
    private readonly ConfigurationWizardWindowController _configurationWizardWindowController;
    private readonly ManualOffTheRecordSchedule _manualOffTheRecordSchedule;
    private readonly TimeLimitedOffTheRecordSchedule _timeLimitedOffTheRecordSchedule;
    private readonly OffTheRecordStateUpdater _offTheRecordStateUpdater;
    private readonly IObserver<QuitRequestedEvent> _quitRequestedEventObserver;
    /// <summary>
    /// Close callback from Initialize; every menu action calls it, and each child controller
    /// receives the value it holds when that child is first built.
    /// </summary>
    private Action<NSObject> _closePopupWindow;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly Func<SendNowViewController> _sendNowViewControllerFunc;
    private readonly Func<ConfigureServerViewController> _configureServerViewControllerFunc;
    private readonly WindowManager _windowManager;
    private readonly VersionChecker _versionChecker;
    private readonly ILR _lr;
    private readonly IObservableLicenseStatus _observableLicenseStatus;
    private readonly SuspendAwayNotificationService _suspendAwayNotificationService;
    /// <summary>
    /// Both subscriptions are created in ViewWillAppear and disposed in ViewWillDisappear.
    /// </summary>
    private IDisposable _offTheRecordChangedSubscription;
    private IDisposable _versionUpdateAvailabilitySubscription;
    private ConfigureServerViewController _configureServerViewController;
    private SendNowViewController _sendNowViewController;
    private MouseHandlerNSViewOverlay _mouseHandlerNsViewOverlay;
    /// <summary>
    /// The setter drops repeated values and refuses to move from Unlicensed straight to
    /// OffTheRecord; only accepted changes reach OnStatusChanged.
    /// </summary>
    private ApplicationStatus Status
    {
        // An unset status reads as the enum default, Unlicensed.
        get => _status ?? default;
        set
        {
            if (value == _status) 
                return;

            // Example: with Unlicensed stored, setting OffTheRecord is ignored and the menu items
            // stay hidden, while setting Running is accepted.
            if (value == ApplicationStatus.OffTheRecord && _status == ApplicationStatus.Unlicensed)
                return;

            _status = value;
            OnStatusChanged(value);
        }
    }

    /// <summary>
    /// Built once on first use from the factory and handed the close callback. Later reads reuse
    /// the same instance, so its view is re-added to ServerStatusView each time the popup appears.
    /// </summary>
    private ConfigureServerViewController ConfigureServerViewController
    {
        get
        {
            if (_configureServerViewController == null)
            {
                _configureServerViewController = _configureServerViewControllerFunc();
                _configureServerViewController.Initialize(_closePopupWindow);
            }

            return _configureServerViewController;
        }
    }

    /// <summary>
    /// Same lazy single-instance pattern, for the view shown when a server is configured.
    /// </summary>
    private SendNowViewController SendNowViewController
    {
        get
        {
            if (_sendNowViewController == null)
            {
                _sendNowViewController = _sendNowViewControllerFunc();
                _sendNowViewController.Initialize(_closePopupWindow);
            }

            return _sendNowViewController;
        }
    }

    /// <summary>
    /// Loads the MainMenuPopup nib and only stores dependencies; no UI work or subscription happens
    /// until the view appears.
    /// </summary>
    public MainMenuPopupController(
        SynchronizationContext synchronizationContext, 
        Func<SendNowViewController> sendNowViewControllerFunc,
        Func<ConfigureServerViewController> configureServerViewControllerFunc,
        WindowManager windowManager,
        ConfigurationWizardWindowController configurationWizardWindowController,
        ManualOffTheRecordSchedule manualOffTheRecordSchedule,
        TimeLimitedOffTheRecordSchedule timeLimitedOffTheRecordSchedule,
        OffTheRecordStateUpdater offTheRecordStateUpdater,
        IObserver<QuitRequestedEvent> quitRequestedEventObserver,
        GlobalAppSettings globalAppSettings,
        VersionChecker versionChecker,
        ILR lr,
        IObservableLicenseStatus observableLicenseStatus,
        SuspendAwayNotificationService suspendAwayNotificationService)
        : base("MainMenuPopup", NSBundle.MainBundle)
    {
        _synchronizationContext = synchronizationContext;
        _windowManager = windowManager;
        _configurationWizardWindowController = configurationWizardWindowController;
        _manualOffTheRecordSchedule = manualOffTheRecordSchedule;
        _timeLimitedOffTheRecordSchedule = timeLimitedOffTheRecordSchedule;
        _offTheRecordStateUpdater = offTheRecordStateUpdater;
        _quitRequestedEventObserver = quitRequestedEventObserver;
        _globalAppSettings = globalAppSettings;
        _versionChecker = versionChecker;
        _lr = lr;
        _observableLicenseStatus = observableLicenseStatus;
        _suspendAwayNotificationService = suspendAwayNotificationService;
        _sendNowViewControllerFunc = sendNowViewControllerFunc;
        _configureServerViewControllerFunc = configureServerViewControllerFunc;
    }

    /// <summary>
    /// Must be called before the view appears, since the action handlers and the lazily created
    /// child controllers use this callback.
    /// </summary>
    public void Initialize(Action<NSObject> onClosePopupWindow)
    {
        _closePopupWindow = onClosePopupWindow;
    }

    /// <summary>
    /// Away-notification visibility is recomputed from a fresh settings snapshot on each
    /// appearance.
    /// </summary>
    public override void ViewDidAppear()
    {
        RefreshAwayNotificationsVisibility(_globalAppSettings.GetSnapshot());
        base.ViewDidAppear();
    }

    public override void ViewWillAppear()
    {
        // Runs before the subscriptions below, so the server area and version button are filled
        // from current values before any event arrives.
        SetInitialState();
        // A new overlay on each appearance, matched by its removal and disposal in
        // ViewWillDisappear.
        _mouseHandlerNsViewOverlay = new MouseHandlerNSViewOverlay(btnPopUpOffTheRecord, HandleBtnPopUpOffTheRecordClick);

        View.AddSubview(_mouseHandlerNsViewOverlay);

        // Off-the-record events arrive on the task pool and their handler marshals back to the UI
        // through the synchronization context; version events, whose handler sets the version
        // button, are observed on that context.
        _offTheRecordChangedSubscription = _offTheRecordStateUpdater.Observe()
            .ObserveOn(Schedulers.TaskPool)
            .SafeSubscribe(OnOffTheRecordChanged);
        
        _versionUpdateAvailabilitySubscription = _versionChecker.ObserveVersionUpdateAvailability()
            .ObserveOn(_synchronizationContext)
            .SafeSubscribe(OnVersionUpdateAvailable);

        // License state is read once per appearance. It depends on the off-the-record menu item's
        // state, so it reflects whatever OnOffTheRecordChanged has applied so far.
        UpdateLicenseState(_observableLicenseStatus.LicenseStatus);
        base.ViewWillAppear();
    }

    /// <summary>
    /// Mouse-down handler for the overlay: returning true consumes the click, returning false lets
    /// the overlay's base MouseDown run.
    /// </summary>
    private bool HandleBtnPopUpOffTheRecordClick(NSEvent mouseDownEvent)
    {
        var isCurrentOnTheRecord = false;

        // Send runs the delegate synchronously on the UI context, so the captured flag is set
        // before the return below reads it.
        _synchronizationContext.Send(_ =>
        {
            // The state item shows On while recording is on the record, as set in
            // OnOffTheRecordChanged.
            isCurrentOnTheRecord = menuItemOffTheRecordState.State == NSCellStateValue.On;

            // When on the record the click is not consumed and normal handling continues.
            if (isCurrentOnTheRecord)
                return;
            
            // When currently off the record, a click goes straight back on the record and closes
            // the popup instead of passing the click on.
            _manualOffTheRecordSchedule.SetOffTheRecord(isCurrentOnTheRecord: false);
            _closePopupWindow(menuItemOffTheRecordState);
        }, null);

        // Example: item state Off means off the record, so the flag stays false and true is
        // returned, consuming the click.
        return !isCurrentOnTheRecord;
    }

    /// <summary>
    /// Subscriptions and the overlay are made in ViewWillAppear and released here, so each show and
    /// hide cycle holds only one of each.
    /// </summary>
    public override void ViewWillDisappear()
    {
        _offTheRecordChangedSubscription?.Dispose();
        _versionUpdateAvailabilitySubscription?.Dispose();
        // Removed from the view hierarchy before disposal; ViewWillAppear adds a fresh overlay
        // next time.
        _mouseHandlerNsViewOverlay?.RemoveFromSuperview();
        _mouseHandlerNsViewOverlay?.Dispose();
        base.ViewWillDisappear();
    }

    private void SetInitialState()
    {
        // ServerStatusView holds at most one child, added below, so removing the first subview
        // clears the previous server view before the current one is added.
        if (ServerStatusView.Subviews.Length > 0)
            ServerStatusView.Subviews[0].RemoveFromSuperview();

        var appSettings = _globalAppSettings.GetSnapshot();

        // A configured server shows the send-now view and a missing one shows the configure-server
        // prompt. The menu title reads Cloud settings when the credentials are cloud credentials,
        // otherwise Server settings.
        var server = appSettings.GetServer();
        if (server != null)
        {
            ServerStatusView.AddSubview(SendNowViewController.View);
            menuConfigureServer.Title = server.Credentials is Client.Licensing.Cloud.CloudCommunication.CloudCredentials ? "Cloud settings" : "Server settings";
        }
        else
        {
            ServerStatusView.AddSubview(ConfigureServerViewController.View);
            menuConfigureServer.Title = "Configure server";
        }

        // The Preferences entry is hidden when settings editing is not allowed.
        btnPreferences.Hidden = !appSettings.GetGeneralAllowEditSettings();


        // The button is updated only when the manual off-the-record stream already holds a value;
        // otherwise its enabled state is left as it was.
        if (_offTheRecordStateUpdater.ObserveManualOffTheRecordEnabled().TryGetValue(out var value)) 
            btnPopUpOffTheRecord.Enabled = value.Enabled;

        // Applies the checker's current version details at once, without waiting for the
        // subscription.
        OnVersionUpdateAvailable(new VersionUpdateAvailable(_versionChecker.NewVersionDetails));
    }

    /// <summary>
    /// Shows the resume button only when the coming-from-away notification setting is on and
    /// notifications are suspended for the current local date, computed with the configured
    /// day-start shift.
    /// </summary>
    private void RefreshAwayNotificationsVisibility(IGlobalAppSettingsSnapshot globalApplicationSettingsSnapshot)
    {
        var currentLocalDate = GetLocalDate(Oblatix.ManicTime.Shared.ObservableClocks.ObservableClock.Now, globalApplicationSettingsSnapshot.GetDayStartShift());
        var shouldShowSuspendIndicator = globalApplicationSettingsSnapshot.GetPrivacyAndNotificationsComingFromAwayNotification()
                                          && globalApplicationSettingsSnapshot.ShouldSuspendAwayNotificationForDate(currentLocalDate);

        // Send blocks until the UI context has applied the visibility.
        _synchronizationContext.Send(_ =>
        {
            btnEnableAwayNotifications.Hidden = !shouldShowSuspendIndicator;
        }, null);
    }

    /// <summary>
    /// Called on the task pool, with the menu item updated synchronously on the UI context. Off the
    /// record sets state Off, the off image and a title offering to go back on; on the record does
    /// the reverse.
    /// </summary>
    private void OnOffTheRecordChanged(ScheduledOffTheRecordStateChanged @event)
    {
        _synchronizationContext.Send(_ =>
        {

            if (@event.IsOffTheRecord)
            {
                menuItemOffTheRecordState.State = NSCellStateValue.Off;
                menuItemOffTheRecordState.Image = menuItemOffTheRecordState.OffStateImage;
                menuItemOffTheRecordState.Title = "Go on the record";
            }
            else
            {
                menuItemOffTheRecordState.State = NSCellStateValue.On;
                menuItemOffTheRecordState.Image = menuItemOffTheRecordState.OnStateImage;
                menuItemOffTheRecordState.Title = "Go off the record";
            }
        }, null);
    }

    /// <summary>
    /// Async void with a catch-all that logs, so a failure here never reaches the observable pipeline.
    /// </summary>
    private async void OnVersionUpdateAvailable(VersionUpdateAvailable versionUpdate)
    {
        try
        {
            var appVersion = Oblatix.ManicTime.Shared.SystemInformation.SystemInfo.Current.ApplicationVersion;

            // The title is always the installed version, right-aligned over its whole range;
            // newer-version styling only adds an underline and red colour.
            var attributedTitle = new NSMutableAttributedString(appVersion.ToString());
            var paragraphStyle = new NSMutableParagraphStyle { Alignment = NSTextAlignment.Right };
            var fullRange = new NSRange(0, attributedTitle.Length);
            attributedTitle.AddAttribute(NSStringAttributeKey.ParagraphStyle, paragraphStyle, fullRange);

            btnVersionInfo.Alignment = NSTextAlignment.Right;

            // Missing details or an unparsable version leave the plain title. Example: installed
            // 2.1.0 and offered 2.2 gives 2.2 > 2.1.0, so the title turns red and underlined; an
            // offered 2.1 counts as lower than 2.1.0, because Version treats a missing build
            // number as -1.
            if (Version.TryParse(versionUpdate?.VersionDetails?.Version, out var version) && version > appVersion)
            {
                _isNewVersionAvailable = true;

                attributedTitle.AddAttribute(NSStringAttributeKey.UnderlineStyle, NSNumber.FromInt32((int) NSUnderlineStyle.Single),
                    fullRange);
                attributedTitle.AddAttribute(NSStringAttributeKey.ForegroundColor, NSColor.Red, fullRange);
            }

            btnVersionInfo.AttributedTitle = attributedTitle;
        }
        catch (Exception ex)
        {
            Oblatix.ManicTime.Shared.Logging.ApplicationLog.WriteError(ex);
        }
    }

    /// <summary>
    /// An invalid license forces Unlicensed. A valid one picks OffTheRecord or Running from the
    /// state item, where Off means off the record.
    /// </summary>
    private void UpdateLicenseState(LicenseStatus status)
    {
        if (!LicenseStatusHelper.IsValid(status))
        {
            SetApplicationStatus(ApplicationStatus.Unlicensed);
            return;
        }

        SetApplicationStatus(menuItemOffTheRecordState.State == NSCellStateValue.Off ? ApplicationStatus.OffTheRecord : ApplicationStatus.Running);
    }

    private void SetApplicationStatus(ApplicationStatus status)
    {
        Status = status;
    }

    /// <summary>
    /// Six menu entries are hidden when unlicensed and shown for any other status, so Running and
    /// OffTheRecord give the same menu.
    /// </summary>
    private void OnStatusChanged(ApplicationStatus status)
    {
        _synchronizationContext.Send(_ =>
        {
            var isUnlicensed = status == ApplicationStatus.Unlicensed;

            menuChangeLicense.Hidden = menuAbout.Hidden = isUnlicensed;
            menuOpenDataFolder.Hidden = isUnlicensed;
            menuExport.Hidden = isUnlicensed;
            menuConfigureServer.Hidden = isUnlicensed;
            menuPreferences.Hidden = isUnlicensed;
        }, null);
    }

    /// <summary>
    /// Typed view accessor; the cast throws if the nib's root view is not a MainMenuPopup.
    /// </summary>
    public new MainMenuPopup View => (MainMenuPopup)base.View;

    private static Date GetLocalDate(DateTimeOffset utcDateTime, DayStartShift dayStartShift)
    {
        return SharedDateTimeHelper.Date(utcDateTime, dayStartShift);
    }

    /// <summary>
    /// Each action handler performs its action, then calls the close callback with the sender.
    /// </summary>
    partial void OnAbout(NSObject sender)
    {
        _windowManager.Show<AboutViewController>(sender);
        _closePopupWindow(sender);
    }

    partial void OnChangeLicense(NSObject sender)
    {
        // Opens the wizard in license mode. OnConfigureServer below uses the server contact mode,
        // and both pass ByUser and Unlicensed to the wizard.
        _configurationWizardWindowController.ShowWindow(ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState.ConfigurationMode.License, Client.ConfigurationWizard.Configuration.ConfigurationState.ConfigurationOpenReason.ByUser, LicenseStatus.Unlicensed, sender);
        _closePopupWindow(sender);
    }

    partial void OnConfigureServer(NSObject sender)
    {
        _configurationWizardWindowController.ShowWindow(ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState.ConfigurationMode.ServerContactingPoint, Client.ConfigurationWizard.Configuration.ConfigurationState.ConfigurationOpenReason.ByUser, LicenseStatus.Unlicensed, sender);
        _closePopupWindow(sender);
    }

    partial void OnEnableAwayNotifications(NSObject sender)
    {
        // Wait blocks the calling thread until the resume finishes. A failed resume throws
        // AggregateException from Wait, so the popup is not closed.
        _suspendAwayNotificationService.ResumeAwayNotificationAsync(CancellationToken.None).Wait();
        _closePopupWindow(sender);
    }

    partial void OnExportDataToFile(NSObject sender)
    {
        _windowManager.Show<ExportDataViewController>(sender);
        _closePopupWindow(sender);
    }

    partial void OnOffTheRecord(NSObject sender)
    {
        // This menu action goes off the record; the overlay handler takes care of going back on.
        _manualOffTheRecordSchedule.SetOffTheRecord(isCurrentOnTheRecord: true);
        _closePopupWindow(sender);
    }

    partial void OnOffTheRecordForFifteenMinutes(NSObject sender)
    {
        // The three timed entries differ only in the duration value passed to the schedule.
        _timeLimitedOffTheRecordSchedule.ScheduleForDuration(Client.ScheduledTracking.OffTheRecordForDurationEnum.ForFifteenMinutes);
        _closePopupWindow(sender);
    }

    partial void OnOffTheRecordForOneHour(NSObject sender)
    {
        _timeLimitedOffTheRecordSchedule.ScheduleForDuration(Client.ScheduledTracking.OffTheRecordForDurationEnum.ForOneHour);
        _closePopupWindow(sender);
    }

    partial void OnOffTheRecordUntilTomorrow(NSObject sender)
    {
        _timeLimitedOffTheRecordSchedule.ScheduleForDuration(Client.ScheduledTracking.OffTheRecordForDurationEnum.UntilTomorrow);
        _closePopupWindow(sender);
    }

    partial void OnOpenDataFolder(NSObject sender)
    {
        var applicationSettings = _globalAppSettings.GetSnapshot();

        // Opens the data directory from a fresh settings snapshot, using the Finder application.
        NSWorkspace.SharedWorkspace.OpenFile(applicationSettings.DataDir(), "Finder");
        _closePopupWindow(sender);
    }

    partial void OnPreferences(NSObject sender)
    {
        _windowManager.Show<PreferencesViewController>(sender);
        _closePopupWindow(sender);
    }

    partial void OnQuit(NSObject sender)
    {
        // Closes the popup before publishing the quit request.
        _closePopupWindow(sender);
        _quitRequestedEventObserver.OnNext(new QuitRequestedEvent());
    }

    partial void OnVersionButtonClick(NSObject sender)
    {
        // Opens the download page only after a newer version has been detected; otherwise the
        // click just closes the popup.
        if (_isNewVersionAvailable)
            NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl("http://www.product-site.example/download"));

        _closePopupWindow(sender);
    }

    /// <summary>
    /// Declaration order makes Unlicensed the default value, which the Status getter returns before
    /// any assignment.
    /// </summary>
    private enum ApplicationStatus
    {
        Unlicensed,
        Running,
        OffTheRecord
    }
}
