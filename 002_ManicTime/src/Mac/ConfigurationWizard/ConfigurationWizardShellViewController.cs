/*
 * Hosts a step-by-step configuration wizard in a macOS window. It swaps each step's view
 * controller into a content area, resizes the window to fit, and sets the titles and visibility of
 * the two buttons from a button layout value. Button clicks, overlay cancels and window-close
 * attempts all become MoveNext or Quit requests passed to DoMoveNextAsync. On load,
 * ResetControllerState runs on a background task, then the first MoveNext runs, then the positive
 * button is enabled. Step views are built by factory methods that create them on the main thread,
 * and cancellation goes through OnCancelTask.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AsyncHelpers;
using Oblatix.ManicTime.Shared.Helpers;
using Foundation;
using ManicTime.Client.ApplicationControlling;
using ManicTime.Client.ComponentModel;
using ManicTime.Client.ConfigurationWizard.CloudCredentialsView;
using ManicTime.Client.ConfigurationWizard.Configuration;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Client.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Client.ConfigurationWizard.FinishConfigurationView;
using ManicTime.Client.ConfigurationWizard.LocalLicenseView;
using ManicTime.Client.ConfigurationWizard.PublishSettingsView;
using ManicTime.Client.ConfigurationWizard.ServerCredentialsView;
using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.Cloud;
using ManicTime.Client.Licensing.Cloud.Settings;
using ManicTime.Client.ServerCommunication;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using ManicTime.Client.Tracker.Mac;
using Microsoft.Extensions.DependencyInjection;
using ObjCRuntime;
using ManicTime.Mac.ConfigurationWizard.CloudCredentialsView;
using ManicTime.Mac.ConfigurationWizard.ConfigurationSourceView;
using ManicTime.Mac.ConfigurationWizard.DeviceSelectionView;
using ManicTime.Mac.ConfigurationWizard.FinishConfigurationView;
using ManicTime.Mac.ConfigurationWizard.LocalLicenseView;
using ManicTime.Mac.ConfigurationWizard.PublishSettingsView;
using ManicTime.Mac.ConfigurationWizard.ServerCredentialsView;

namespace ManicTime.Mac.ConfigurationWizard;
#nullable enable

[Register("ConfigurationWizardShellViewController")]
public partial class ConfigurationWizardShellViewController : NSWindowController
{
    #region State

    /// <summary>
    /// Stays null until set elsewhere in the class. While it is null, OnDeleteEvent blocks the
    /// window from closing and turns the close into a wizard request instead.
    /// </summary>
    private bool? _configurationSuccess;
    /// <summary>
    /// Read by OnDeleteEvent only once _configurationSuccess has a value. When true, closing the
    /// window asks for confirmation and then exits the application.
    /// </summary>
    private bool _shutdown;

    /// <summary>
    /// Backing field for ButtonConfiguration, compared on assignment so an unchanged layout does
    /// not touch the buttons.
    /// </summary>
    private ConfigurationButtons _buttonConfiguration;

    /// <summary>
    /// Outlets are connected when the nib loads. The null! initializers only silence nullable
    /// warnings, and ReleaseDesignerOutlets disposes and clears the outlets.
    /// </summary>
    [Outlet]
    private NSButton? btnNegative { get; set; } = null!;

    [Outlet]
    private NSButton? btnPositive { get; set; } = null!;

    [Outlet]
    private NSView? contentView { get; set; } = null!;

    #endregion

    #region Helper fields

    /// <summary>
    /// Only the main constructor assigns it. The view factories dereference it with !, so step
    /// views can only be built on instances created through that constructor.
    /// </summary>
    private readonly ConfigurationService? _configurationService;
    /// <summary>
    /// OnCancelTask cancels it through ?., so a null source is tolerated.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    private CancellationTokenSource? _revokeViewCommandsCancellationTokenSource;
    private readonly ConfigurationWizardController _configurationWizardController;
    private readonly CloudLicenseService _cloudLicenseService;
    private readonly CloudClient _cloudClient;
    private readonly TestServerConnection _testServerConnection;
    private readonly ILU _lu;
    private readonly IApplicationController _applicationController;
    private readonly ErrorService _errorService;
    /// <summary>
    /// Its ButtonConfiguration decides whether OnDeleteEvent maps a window close to MoveNext or
    /// Quit.
    /// </summary>
    private ConfigurationControllerState _controllerState;
    private ConfigurationMode _configurationMode;
    private ConfigurationOpenReason _openReason;
    private NSViewController? _currentConfigurationViewModel;
    /// <summary>
    /// OnCancel probes this lock with a zero timeout to tell whether a step is already running.
    /// </summary>
    private readonly AsyncLock _moveNextLock = new AsyncLock();

    /// <summary>
    /// Assigning a different non-null controller swaps its view in and resizes the window.
    /// Assigning the same instance or null leaves the current view on screen.
    /// </summary>
    public NSViewController? CurrentConfigurationViewModel
    {
        get => _currentConfigurationViewModel;
        set
        {
            if (_currentConfigurationViewModel == value)
                return;
            _currentConfigurationViewModel = value;
            if (_currentConfigurationViewModel != null)
                SetContentViewController(_currentConfigurationViewModel);
        }
    }

    /// <summary>
    /// Assigning a different value immediately retitles the two buttons and shows or hides them.
    /// </summary>
    public ConfigurationButtons ButtonConfiguration
    {
        get => _buttonConfiguration;
        set
        {
            if (_buttonConfiguration == value)
                return;
            _buttonConfiguration = value;
            SetButtonContent(_buttonConfiguration);
        }
    }

    /// <summary>
    /// Created in WindowDidLoad and disposed in Close. SetRefreshing dereferences it with !, so it
    /// must only be called between those two points.
    /// </summary>
    private ProgressOverlay? _overlay;
    /// <summary>
    /// Raised by OnCancelTask before the token source is cancelled.
    /// </summary>
    private event EventHandler? _onCancelTaskHandler;

    #endregion

    #region Constructors

    /// <summary>
    /// Runtime constructors for wrapping a native object or decoding from a nib. They leave all the
    /// service fields unassigned.
    /// </summary>
    public ConfigurationWizardShellViewController(IntPtr handle) : base(handle)
    {
    }

    [Export("initWithCoder:")]
    public ConfigurationWizardShellViewController(NSCoder coder) : base(coder)
    {
    }

    /// <summary>
    /// Loads the window from the ConfigurationWizardShellView nib and keeps the services that the
    /// step view factories pass on.
    /// </summary>
    public ConfigurationWizardShellViewController(
        ConfigurationService configurationService,
        ConfigurationWizardController configurationWizardController,
        CloudLicenseService cloudLicenseService,
        CloudClient cloudClient,
        TestServerConnection testServerConnection,
        ILU lu,
        IApplicationController applicationController,
        ErrorService errorService)
        : base("ConfigurationWizardShellView")
    {
        _configurationService = configurationService;
        _configurationWizardController = configurationWizardController;
        _cloudLicenseService = cloudLicenseService;
        _cloudClient = cloudClient;
        _testServerConnection = testServerConnection;
        _lu = lu;
        _applicationController = applicationController;
        _errorService = errorService;
    }

    public override void AwakeFromNib()
    {
        base.AwakeFromNib();
    }

    #endregion

    #region Private

    private void SetRefreshing(bool refreshing)
    {
        _overlay!.SetRefreshing(refreshing);
    }

    #endregion

    /// <summary>
    /// The overlay and button handlers are wired before the background chain starts, so progress
    /// and clicks are handled from the first step onward.
    /// </summary>
    public override void WindowDidLoad()
    {
        base.WindowDidLoad();

        _overlay = new ProgressOverlay(Window.ContentView!);
        _overlay.OnProgressCancelled += OverlayOnProgressCancelled;

        btnPositive.Activated += BtnPositiveOnActivated;
        btnNegative.Activated += BtnNegativeOnActivated;

        SetRefreshing(true);
        SetButtonContent(ConfigurationButtons.Next);
        // ContinueWith runs each continuation even if the previous task faulted. The continuations
        // run on pool threads, which is why enabling the button is marshalled back to the main
        // thread.
        Task
            .Run(ResetControllerState)
            .ContinueWith(_ => DoMoveNextAsync(ConfigurationRequestAction.MoveNext))
            .ContinueWith(_ => InvokeOnMainThread(() => { btnPositive.Enabled = true; })).Forget();
    }

    /// <summary>
    /// Handlers are detached before the overlay is disposed, so no event reaches a disposed overlay
    /// or this controller after closing.
    /// </summary>
    public override void Close()
    {
        btnPositive.Activated -= BtnPositiveOnActivated;
        btnNegative.Activated -= BtnNegativeOnActivated;
        _overlay!.OnProgressCancelled -= OverlayOnProgressCancelled;
        _overlay.Dispose();
        _overlay = null;
        base.Close();
    }

    /// <summary>
    /// A cancel from the overlay hides the progress state first, then cancels the running task.
    /// </summary>
    private void OverlayOnProgressCancelled(object? sender, EventArgs e)
    {
        SetRefreshing(false);
        OnCancelTask();
    }

    /// <summary>
    /// Only subviews implementing IConfigurationWizardView are removed, so other subviews stay. The
    /// window gets 50 extra points for the button row. For example, a 480x300 view gives a 480x350
    /// content size, and contentView's frame origin y is 350 - 300 = 50, which places it above the
    /// bottom strip in AppKit's bottom-left coordinates.
    /// </summary>
    private void SetContentViewController(NSViewController viewController)
    {
        contentView.Subviews.OfType<IConfigurationWizardView>().Cast<NSView>().Each(subview => subview.RemoveFromSuperview());
        var view = viewController.View;

        var contentSize = new CGSize(view.Frame.Width, view.Frame.Height + 50);
        Window.SetContentSize(contentSize);

        var width = view.Frame.Width;
        var height = view.Frame.Height;

        contentView.Frame = new CGRect(0, contentSize.Height - height, width, height);
        contentView.AutoresizesSubviews = false;
        contentView.AddSubview(viewController.View);
        contentView.WantsLayer = true;
    }

    private void BtnNegativeOnActivated(object? sender, EventArgs e)
    {
        OnConfigurationRequest(ConfigurationRequestAction.Quit);
    }

    private void BtnPositiveOnActivated(object? sender, EventArgs e)
    {
        OnConfigurationRequest(ConfigurationRequestAction.MoveNext);
    }

    /// <summary>
    /// Any action other than MoveNext or Quit throws.
    /// </summary>
    private void OnConfigurationRequest(ConfigurationRequestAction request)
    {
        switch (request)
        {
            case ConfigurationRequestAction.MoveNext: OnNextStep(); break;
            case ConfigurationRequestAction.Quit: OnCancel(); break;
            default: throw new ArgumentOutOfRangeException(nameof(request), request, null);
        }
    }

    private async void OnNextStep()
    {
        await DoMoveNextAsync(ConfigurationRequestAction.MoveNext);
    }

    /// <summary>
    /// If the lock cannot be taken at once, a step is running, so that step is cancelled instead of
    /// queueing a Quit. Otherwise the lock is released immediately, so it is not held while the
    /// Quit request is made. Because of ConfigureAwait(false), the rest of the method may continue
    /// off the main thread.
    /// </summary>
    private async void OnCancel()
    {
        var stepLock = await _moveNextLock.TryLockAsync(TimeSpan.Zero).ConfigureAwait(false);
        if (stepLock == null)
        {
            OnCancelTask();
            return;
        }

        stepLock.Dispose();

        await DoMoveNextAsync( ConfigurationRequestAction.Quit);
    }

    /// <summary>
    /// Hides the base Window with a typed cast. It throws if the loaded window is of any other
    /// class.
    /// </summary>
    public new ConfigurationWizardShellView Window => (ConfigurationWizardShellView)base.Window!;

    /// <summary>
    /// Titles follow this switch, not the enum names. PrevNext shows Ok/Exit and Exit shows
    /// Next/Exit. A hidden button also gets an empty title.
    /// </summary>
    private void SetButtonContent(ConfigurationButtons buttons)
    {
        switch (buttons)
        {
            case ConfigurationButtons.Next:
                btnPositive.Title = "Next";
                btnPositive.Hidden = false;
                btnNegative.Title = "Cancel";
                btnNegative.Hidden = false;
                break;
            case ConfigurationButtons.Ok:
                btnPositive.Title = "Ok";
                btnPositive.Hidden = false;
                btnNegative.Title = "Cancel";
                btnNegative.Hidden = false;
                break;
            case ConfigurationButtons.OkOnly:
                btnPositive.Title = "Ok";
                btnPositive.Hidden = false;
                btnNegative.Title = string.Empty;
                btnNegative.Hidden = true;
                break;
            case ConfigurationButtons.Back:
                btnPositive.Title = string.Empty;
                btnPositive.Hidden = true;
                btnNegative.Title = "Cancel";
                btnNegative.Hidden = false;
                break;
            case ConfigurationButtons.PrevNext:
                btnPositive.Title = "Ok";
                btnPositive.Hidden = false;
                btnNegative.Title = "Exit";
                btnNegative.Hidden = false;
                break;
            case ConfigurationButtons.Exit:
                btnPositive.Title = "Next";
                btnPositive.Hidden = false;
                btnNegative.Title = "Exit";
                btnNegative.Hidden = false;
                break;
            case ConfigurationButtons.BackOnly:
                btnPositive.Title = string.Empty;
                btnPositive.Hidden = true;
                btnNegative.Title = "Exit";
                btnNegative.Hidden = false;
                break;
            default: throw new ArgumentOutOfRangeException(nameof(buttons), buttons, null);
        }
    }

    /// <summary>
    /// Only stores the two values and starts no UI work.
    /// </summary>
    public void Initialize(ConfigurationMode configurationMode, ConfigurationOpenReason configurationOpenReason)
    {
        _configurationMode = configurationMode;
        _openReason = configurationOpenReason;
    }

    /// <summary>
    /// Marshals the error display to the main thread, passing false through to the error service.
    /// </summary>
    private void ShowError(Exception exception) => InvokeOnMainThread(() => _errorService.ShowError(exception, false));

    /// <summary>
    /// The order is: raise the event, cancel the token, then hide the overlay. Hiding is marshalled
    /// to the main thread because OnCancel can reach this method from a pool thread.
    /// </summary>
    private void OnCancelTask()
    {
        _onCancelTaskHandler?.Invoke(this, EventArgs.Empty);
        _cancellationTokenSource?.Cancel();
        InvokeOnMainThread(() => SetRefreshing(false));
    }

    /// <summary>
    /// PerformClose goes through the window's normal close path, like pressing its close button,
    /// unlike calling Close directly.
    /// </summary>
    private void CloseWindow()
    {
        InvokeOnMainThread(() => Window.PerformClose(this));
    }

    /// <summary>
    /// Returns whether the close may go ahead. While the result is unknown, the method returns
    /// false, and the finally block still runs to send a request: MoveNext for the OkOnly layout,
    /// Quit for the others. An unlisted layout throws from the finally block, which replaces the
    /// return value. When the result is known and _shutdown is set, a confirmation dialog is shown
    /// and the method returns false. Only a response of 0 marks shutdown, closes the window and
    /// exits the app. Otherwise the method returns true.
    /// </summary>
    public bool OnDeleteEvent(Action<bool> setIsShuttingDown)
    {
        if (!_configurationSuccess.HasValue)
        {
            try
            {
                return false;
            }
            finally
            {
                ConfigurationRequestAction requestAction;
                switch (_controllerState.ButtonConfiguration)
                {
                    case ConfigurationButtons.OkOnly:
                        requestAction = ConfigurationRequestAction.MoveNext;
                        break;
                    case ConfigurationButtons.Next:
                    case ConfigurationButtons.Ok:
                    case ConfigurationButtons.Back:
                    case ConfigurationButtons.PrevNext:
                    case ConfigurationButtons.BackOnly:
                    case ConfigurationButtons.Exit:
                        requestAction = ConfigurationRequestAction.Quit;
                        break;
                    default: throw new ArgumentOutOfRangeException();
                }

                DoMoveNextAsync(requestAction).Forget();
            }
        }
        else
        {
            if (_shutdown)
            {
                WindowHelper.ShowConfirmBox(Window, "License type not selected",
                    "You have not selected license type. This will shutdown ManicTime.\nAre you sure you want to continue?",
                    response =>
                    {
                        if (response == 0)
                        {
                            setIsShuttingDown(true);
                            InvokeOnMainThread(Close);
                            _applicationController.ExitAsync().Forget();
                        }
                    }, "Yes", "No");
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Disposes each outlet and sets it to null. The null checks make repeated calls harmless.
    /// </summary>
    private void ReleaseDesignerOutlets()
    {
        if (btnNegative != null)
        {
            btnNegative.Dispose();
            btnNegative = null;
        }

        if (btnPositive != null)
        {
            btnPositive.Dispose();
            btnPositive = null;
        }

        if (contentView != null)
        {
            contentView.Dispose();
            contentView = null;
        }
    }

    #region Methods to override base view controllers

    /// <summary>
    /// Each factory builds its AppKit view controller on the main thread and returns it to the
    /// calling thread.
    /// </summary>
    private IConfigurationSourceConfigurationView CreateConfigurationSourceConfigurationView() => InvokeOnMainThread(()
        => new ConfigurationSourceViewController(_configurationService!));

    private ILocalLicenseConfigurationView CreateLocalLicenseConfigurationView() => InvokeOnMainThread(
        () => new LocalLicenseViewController(_configurationService!, _lu));

    private ICloudCredentialsConfigurationView CreateCloudCredentialsConfigurationView() => InvokeOnMainThread(
        () => new CloudCredentialsViewController(_configurationService!, _cloudLicenseService, _cloudClient));

    private IDeviceSelectionConfigurationView CreateDeviceSelectionConfigurationView()
        => InvokeOnMainThread(()
            => new DeviceSelectionViewController(Window, _configurationService!));

    private IPublishSettingsConfigurationView CreatePublishSettingsView()
        => InvokeOnMainThread(()
            => new PublishSettingsViewController(_configurationService!));

    private IServerCredentialsConfigurationView CreateServerCredentialsView()
        => InvokeOnMainThread(()
            => new ServerCredentialsViewController(_configurationService!, _testServerConnection!,
                _errorService));

    private IFinishConfigurationView CreateFinishConfiguration()
        => InvokeOnMainThread(()
            => new FinishConfigurationViewController(_configurationService!));
    
    /// <summary>
    /// base.InvokeOnMainThread waits for the delegate to finish, so result is assigned before it is
    /// returned. On the main thread the delegate runs inline.
    /// </summary>
    private T InvokeOnMainThread<T>(Func<T> action) where T : IConfigurationView
    {
        T result = default!;
        base.InvokeOnMainThread(() => result = action!());
        return result;
    }
    #endregion
}
