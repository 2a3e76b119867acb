/*
 * Runs the macOS tracker's lifecycle. Launch loads settings from the app defaults plus a read-only
 * JSON file beside the bundle, builds the container and starts the application controller. The
 * controller's result picks the UI: an error window if it faults, a console output window if it
 * returns false, otherwise a status-bar icon with a popup menu. AppKit work is posted to the
 * context captured at launch. Shutdown requests go through the controller's exit when there is one
 * and end in Terminate.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using Autofac;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Ioc;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.SystemInformation;
using Foundation;
using ManicTime.Client.ApplicationControlling;
using ManicTime.Mac;
using ManicTime.Mac.AppSettings;
using ManicTime.Mac.StartupServices;
using Plugins.Mac;

namespace ManicTime.Client.Tracker.Mac
{
	[Register("AppDelegate")]
	public class AppDelegate : NSApplicationDelegate
	{
		/// <summary>
		/// Other code resolves services through this static property. It stays null until Init
		/// configures the container.
		/// </summary>
		public static IServiceLocator ServiceLocator { get; private set; }

		private ContainerConfiguration _containerConfiguration;
		private const int NSVariableStatusItemLength = -1;
		private SynchronizationContext _mainSynchronizationContext;
		private NSStatusItem _statusBar;
		private IApplicationController _applicationController;

		public AppDelegate() : base()
		{
			// These handlers are registered in the constructor, before DidFinishLaunching, so
			// failures during startup are logged too. Unobserved task exceptions are only logged.
			AppDomain.CurrentDomain.UnhandledException += AppDomain_CurrentDomain_UnhandledException;
			TaskScheduler.UnobservedTaskException += (_, e) => ApplicationLog.WriteError(e.Exception);
		}

		public override void DidFinishLaunching(NSNotification notification)
		{
			Init();
		}

		/// <summary>
		/// ExitAsync is not awaited and the reply is Now. The controller's Exited handler runs
		/// Terminate later.
		/// </summary>
		public override NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
		{
			ApplicationLog.WriteInfo("OsX Shutting down. Start terminate...");
			ShutdownApplication();
			ApplicationLog.WriteInfo("OsX Shutting down. End terminate...");
			return NSApplicationTerminateReply.Now;
		}

		private void Init()
		{
			GlobalAppSettings settings;

			try
			{
				// Console output is buffered in memory because OnShowOutputWindow casts it back to
				// MemoryConsoleWriterOutput. That cast depends on this assignment.
				Oblatix.ManicTime.Shared.ConsoleWriting.ConsoleWriter.Output = new Oblatix.ManicTime.Shared.ConsoleWriting.MemoryConsoleWriterOutput();

				settings = new GlobalAppSettings();
				MacClientAppSettingsDefaults.SetMacClientDefaults(settings);

				try
				{
					var settingsSource = new FileSettingsSource(System.IO.Path.Combine(Paths.ApplicationDir + "/../../../", "ManicTimeTrackerSettings.json"), false, true);
					settings.AddReadOnlySource(settingsSource);
				}
				catch (Exception)
				{
					// An unreadable deployment file aborts launch. After the modal alert, the
					// rethrow reaches the outer catch, which logs the error, terminates the app
					// and rethrows.
					new NSAlert()
					{
						MessageText = "Failed to load deployment file!",
					}.RunModal();
					throw;
				}
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
				NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
				throw;
			}

			try
			{
				// The launch context is captured before the modules are registered and the
				// container is built; later posts from background continuations, and the error
				// window of a failed start, rely on it to reach the main thread.
				_mainSynchronizationContext = SynchronizationContext.Current;

				_containerConfiguration = InitModules(settings);

				// The container is configured first because InitializeSettings takes the service
				// locator. The release-date JSON is supplied as a delegate.
				ServiceLocator = _containerConfiguration.Configure();

				GlobalAppSettingsInitializer.InitializeSettings(settings, ServiceLocator, () => new ReleaseDateSettings().GetJson());

				_applicationController = ServiceLocator.GetInstance<IApplicationController>();

				MacClientStartupServiceRegistryExtensions.AddMacClientServices(ServiceLocator.GetInstance<Oblatix.ManicTime.Shared.StartupServices.IStartupServiceRegistry>());

				// This handler is attached before RunAsync, so an exit raised while the controller
				// runs still reaches Terminate.
				_applicationController.Exited += (_, __) => Terminate();

				// FromCurrentSynchronizationContext runs the continuation on the launch context,
				// so InitUI creates the status item on the main thread. A faulted task shows the
				// error window. A false result shows the console window and no status-bar UI.
				_applicationController.RunAsync(SystemInfo.Current.CommandLineArguments)
					.ContinueWith(t =>
					{
						if (t.Exception != null)
							ShowErrorWindow(t.Exception);
						else if (!t.Result)
							OnShowOutputWindow();
						else
						{
							try
							{
								InitUI();
							}
							catch (Exception ex)
							{
								ApplicationLog.WriteError(ex);
							}
						}
					},
					TaskScheduler.FromCurrentSynchronizationContext());

				ServiceLocator.GetInstance<IObservable<QuitRequestedEvent>>().Subscribe(OnQuitRequested);
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
				// If this fails before the controller is resolved, _applicationController stays
				// null, and ShutdownApplication then calls Terminate directly.
				ShowErrorWindow(ex);
			}
		}

		/// <summary>
		/// Registers the shared, storage, client, tracking, store-writing and licensing assemblies
		/// plus this one. It also adds settings, system info and the current synchronization
		/// context as instances. FakeMacPluginsModule is used only when fakePlugin.enabled is
		/// exactly true; false or absent selects MacPluginsModule.
		/// </summary>
		static ContainerConfiguration InitModules(GlobalAppSettings settings)
		{
			StorageConfigurationStartupService.DefaultProviderName = "SQLite";
			Oblatix.ManicTime.Shared.Screenshots.ScreenshotStorageConfigurationService.DefaultProviderName = "LocalDisk";

			var containerConfig = new ContainerConfiguration();

			containerConfig.RegisterAssembly(typeof(Oblatix.ManicTime.Shared.SharedModule).Assembly);
			containerConfig.RegisterAssembly(typeof(Oblatix.ManicTime.Shared.StorageModule).Assembly);
			containerConfig.RegisterAssembly(typeof(Client.ManicTimeClientModule).Assembly);
			containerConfig.RegisterAssembly(typeof(EventTracking.EventTrackingModule).Assembly);
			containerConfig.RegisterAssembly(typeof(LocalStoreWriting.LocalStoreWritingModule).Assembly);
			containerConfig.RegisterAssembly(typeof(Licensing.Cloud.CloudLicensingModule).Assembly);
			containerConfig.RegisterAssembly(typeof(Licensing.LicensingModule).Assembly);
			bool? enabled = settings.GetSnapshot().Get<bool?>("fakePlugin.enabled");

			if (enabled == true)
			{

				containerConfig.RegisterModule(new FakeMacPluginsModule());
			}
			else
			{
				containerConfig.RegisterModule(new MacPluginsModule());
			}
			containerConfig.RegisterAssembly(Assembly.GetExecutingAssembly());

			containerConfig.RegisterInstance(settings);
			containerConfig.RegisterInstance(SystemInfo.Current);
			containerConfig.RegisterInstance(SynchronizationContext.Current);
			containerConfig.Services.AddMacClient(settings, Array.Empty<string>(), "ManicTimeTracker");

			return containerConfig;
		}

		void InitUI()
		{
			_statusBar = NSStatusBar.SystemStatusBar.CreateStatusItem(NSVariableStatusItemLength);

			// A template image lets the system tint the icon for the menu bar's appearance.
			var image = new NSImage(NSBundle.MainBundle.PathForResource("mt_logo_16_2", "pdf"))
			{
				Template = true
			};

			_statusBar.Image = image;
			_statusBar.HighlightMode = true;

			var mainMenuPopupController = ServiceLocator.GetInstance<MainMenuPopupController>();

			MainMenuPopupService.Initialize(_statusBar.Button, mainMenuPopupController);
		}

		void AppDomain_CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			ApplicationLog.WriteError((Exception)e.ExceptionObject);
		}

		void OnShowOutputWindow()
		{
			// The window is posted to the main context because this runs from a task continuation.
			// The console controller receives the buffered output before its window is shown
			// floating and centered.
			_mainSynchronizationContext.Post(_ =>
			{
				try
				{
					var consoleViewController = ServiceLocator.GetInstance<ConsoleViewController>();
					consoleViewController.ConsoleWriterOutput = (Oblatix.ManicTime.Shared.ConsoleWriting.MemoryConsoleWriterOutput)Oblatix.ManicTime.Shared.ConsoleWriting.ConsoleWriter.Output;

					consoleViewController.Window.Level = NSWindowLevel.Floating;
					consoleViewController.Window.MakeKeyAndOrderFront(FromObject(NSApplication.SharedApplication));
					consoleViewController.Window.Center();
				}
				catch (Exception ex)
				{
					ApplicationLog.WriteError(ex);
				}
			}, null);
		}

		static string GetOrCreateDataDir(GlobalAppSettings settings)
		{
			var dataDir = settings.GetSnapshot().DataDir();

			if (!System.IO.Directory.Exists(dataDir))
				System.IO.Directory.CreateDirectory(dataDir);

			return dataDir;
		}

		void OnQuitRequested(QuitRequestedEvent _)
		{
			ShutdownApplication();
		}

		[Outlet]
		NSMenuItem OffTheRecord { get; set; }

		[Outlet]
		NSMenuItem RunAtStartup { get; set; }

		[Outlet]
		NSMenu StatusMenu { get; set; }

		void ReleaseDesignerOutlets()
		{
			if (OffTheRecord != null)
			{
				OffTheRecord.Dispose();
				OffTheRecord = null;
			}

			if (RunAtStartup != null)
			{
				RunAtStartup.Dispose();
				RunAtStartup = null;
			}

			if (StatusMenu != null)
			{
				StatusMenu.Dispose();
				StatusMenu = null;
			}
		}

		/// <summary>
		/// Logs on the calling thread, then posts the window to the main context. A failure while
		/// showing it is only logged.
		/// </summary>
		void ShowErrorWindow(Exception exception)
		{
			ApplicationLog.WriteError(exception);
			_mainSynchronizationContext.Post(_ =>
			{
				try
				{
					ServiceLocator.GetInstance<ErrorService>().ShowError(exception, true);
				}
				catch (Exception ex)
				{
					ApplicationLog.WriteError(ex);
				}
			}, null);
		}

		void ShutdownApplication()
		{
			if (_applicationController != null)
				_applicationController.ExitAsync();
			else
				Terminate();
		}

		void Terminate()
		{
			// A failure disposing the container, including when it was never built, is logged so
			// the termination below is still posted.
			try
			{
				_containerConfiguration.Dispose();
			}
			catch (Exception ex)
			{
				ApplicationLog.WriteError(ex);
			}

			// If no launch context was captured, nothing is posted and the application is not
			// terminated here.
			if (_mainSynchronizationContext != null)
			{
				_mainSynchronizationContext.Post(_ =>
				{
					try
					{
						NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
					}
					catch { }
				}, null);
			}
		}
	}
}
