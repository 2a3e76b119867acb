/*
 * Autofac registrations for the Mac tracker shell: the settings snapshot, the error dialogs and
 * services, the window controllers and the window manager. Window controllers are ExternallyOwned,
 * so the container never disposes them and each controller must release itself.
 */
using System;
using Autofac;
using Oblatix.ManicTime.Shared.AppSettings;
using ManicTime.Client.Licensing;
using ManicTime.Mac;
using ManicTime.Mac.AssistiveView;
using ManicTime.Mac.Windows;
using ManicTime.Mac.SendErrorView;
using AppKit;

namespace ManicTime.Client.Tracker.Mac
{
	public class ShellModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{

		    // SingleInstance means the snapshot is taken once, on first resolve, and every
		    // consumer shares it after that.
		    builder.Register(c => c.Resolve<GlobalAppSettings>().GetSnapshot()).SingleInstance();

            builder.RegisterType<SendErrorViewController>().ExternallyOwned();
            builder.RegisterType<NiceErrorViewController>().ExternallyOwned();
            builder.RegisterType<ErrorService>().SingleInstance();
		    builder.RegisterType<AssistiveViewController>().ExternallyOwned();
            builder.RegisterType<ActivityReader>();
		    builder.RegisterType<ServerSyncService>();

            builder.RegisterType<ServerConnectionConfigurator>();
            builder.RegisterType<SettingsBasedLicenseProvider>().As<ILicenseProvider>();

            builder.RegisterType<MainMenuPopupController>().ExternallyOwned();
            builder.RegisterType<SendNowViewController>().ExternallyOwned();
            builder.RegisterType<ConfigureServerViewController>().ExternallyOwned();
            builder.RegisterType<AwayWindowController>().ExternallyOwned();
            builder.RegisterType<WindowManager>().SingleInstance();
            RegisterController<PreferencesViewController>(builder);
            RegisterController<ExportDataViewController>(builder);
            RegisterController<AboutViewController>(builder);
            RegisterController<ConsoleViewController>(builder);
		}

        /// <summary>
        /// Each call adds one more Func&lt;NSWindowController&gt; registration, so resolving the
        /// collection gives one factory per controller, and each invocation resolves a fresh T.
        /// </summary>
        private void RegisterController<T>(ContainerBuilder builder)
        {
            builder.RegisterType<T>().ExternallyOwned();
            builder.Register(c =>
            {
                // The factory captures a resolved IComponentContext rather than c, because c is
                // valid only during this registration callback.
                var context = c.Resolve<IComponentContext>();
                return new Func<T>(() => context.Resolve<T>());
            }).As<Func<NSWindowController>>().SingleInstance();
        }
    }
}
