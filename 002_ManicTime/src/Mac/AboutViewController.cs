/*
 * Shows the About window: the app's file version and a summary of the current license, with a
 * button that opens the configuration wizard to change the license. The license text is filled
 * once when the nib wakes and again, through the supplied synchronization context, each time a
 * license-changed event arrives. The subscription taken in the constructor lives until the window
 * closes, when it is disposed together with the window and this controller.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;
using ManicTime.Client.ConfigurationWizard.Configuration;
using ConfigurationState = ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.Licensing;
using ManicTime.Client.Licensing.Cloud;
using ManicTime.Mac.ConfigurationWizard;
using ObjCRuntime;

namespace ManicTime.Mac
{
	[Register ("AboutViewController")]
	internal class AboutViewController : NSWindowController
	{
		/// <summary>
		/// Context that license refreshes are posted to, because the outlets they update are AppKit
		/// views, which are meant to be touched on the main thread.
		/// </summary>
		private readonly SynchronizationContext _synchronizationContext;
		private readonly ILR _lr;
		private readonly ConfigurationWizardWindowController _configurationWizardWindowController;
		/// <summary>
		/// Disposed in the WillClose handler; until then every license change queues a refresh.
		/// </summary>
		private IDisposable _licenseChangedEventSubscription;

		// Called when created from unmanaged code
		public AboutViewController(IntPtr handle) : base(handle)
		{
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public AboutViewController(NSCoder coder) : base(coder)
		{
		}

		// Call to load from the XIB/NIB file
		public AboutViewController(SynchronizationContext synchronizationContext, ILR lr, ConfigurationWizardWindowController configurationWizardWindowController,  IObservable<LicenseChangedEvent> licenseChangedEvent)
			: base ("AboutView")
		{
			_synchronizationContext = synchronizationContext;
			_lr = lr;
			_configurationWizardWindowController = configurationWizardWindowController;

			_licenseChangedEventSubscription = licenseChangedEvent.Subscribe(OnLicenseChangedEvent);
		}

		public void OnLicenseChangedEvent(LicenseChangedEvent args)
		{
			// Whatever thread raises the event, the refresh runs through the stored context rather
			// than inline.
			_synchronizationContext.Post(
				_ =>
				{
					RefreshLicense();
				}, 
				null);
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			RefreshLicense();

			VersionInfo.StringValue = GetAssemblyVersion();
			// With ReleasedWhenClosed set, closing releases the native window; the handler below
			// also unsubscribes and disposes the managed wrappers.
			Window.ReleasedWhenClosed = true;
			Window.WillClose += (sender, e) =>
			{
				// Unsubscribing first stops later license events from queuing refreshes against a
				// window that is being torn down.
				_licenseChangedEventSubscription.Dispose();
				Window.OrderOut(this);

				Window.Dispose();
				Dispose();
			};
		}

		//strongly typed window accessor
		public new AboutView Window => (AboutView)base.Window;

		private string GetAssemblyVersion()
		{
			// Reads the file version resource of the executing assembly's file on disk, not the
			// assembly version attribute.
			return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
		}

		private void RefreshLicense()
		{
			var license = _lr.Get();
			// A null license gives a null LicenseType and so lands in the default branch. Each
			// branch sets two label/value rows: the second row is shown only for cloud
			// subscriptions, and the no-license case hides both.
			switch (license?.LicenseType) {
				case LicenseType.Trial:
					{
						LicenseName.StringValue = "Trial";
						lblLicense1_1.StringValue = "Upgrade expiration date";
						// For example, 12 trial days left shows "12 days left".
						License1_2.StringValue = license.TrialDaysLeft + " days left";
						lblLicense2_1.Hidden = License2_2.Hidden = true;
					}
					break;
				case LicenseType.Cloud:
					{
						LicenseName.StringValue = "Cloud subscription";
						lblLicense1_1.StringValue = "Username";
						// The email shown is read from the token stored in the license data.
						License1_2.StringValue = CloudLicenseWebTokenReader.Read(license.LicenseData).Email;
						lblLicense2_1.Hidden = License2_2.Hidden = false;
						lblLicense2_1.StringValue = "Subscription renews on";
						// Formats as day without a leading zero, full month name, a comma and a
						// four-digit year; a missing date passes null to the field.
						License2_2.StringValue = license.FreeUpgradeExpirationDate?.ToString("d MMMM, yyyy");
					}
					break;
				case LicenseType.Standard:
					{
						LicenseName.StringValue = license.Name;
						lblLicense1_1.StringValue = "Upgrade expiration date";
						License1_2.StringValue = license.FreeUpgradeExpirationDate?.ToString("d MMMM, yyyy");
						lblLicense2_1.Hidden = License2_2.Hidden = true;
					}
					break;
				default:
					{
						LicenseName.StringValue = "No license";
						lblLicense1_1.Hidden = License1_2.Hidden = true;
						lblLicense2_1.Hidden = License2_2.Hidden = true;
					}
					break;
			}
		}

		[Outlet]
		private NSTextField lblLicense1_1 { get; set; }

		[Outlet]
		private NSTextField lblLicense2_1 { get; set; }

		[Outlet]
		private NSTextField License1_2 { get; set; }

		[Outlet]
		private NSTextField License2_2 { get; set; }

		[Outlet]
		private NSTextField LicenseName { get; set; }

		[Outlet]
		private NSTextField VersionInfo { get; set; }

		[Action("OnChangeLicense:")]
		private void OnChangeLicense(NSObject args)
		{
			// Opens the wizard at its selector step with the license editable, passing the clicked
			// control through.
			_configurationWizardWindowController.ShowWindow(ConfigurationState.ConfigurationMode.Selector, ConfigurationState.ConfigurationOpenReason.General, LicenseStatus.Editable, args);
		}

		private void ReleaseDesignerOutlets()
		{
			if (lblLicense1_1 != null)
			{
				lblLicense1_1.Dispose();
				lblLicense1_1 = null;
			}

			if (License1_2 != null)
			{
				License1_2.Dispose();
				License1_2 = null;
			}

			if (lblLicense2_1 != null)
			{
				lblLicense2_1.Dispose();
				lblLicense2_1 = null;
			}

			if (License2_2 != null)
			{
				License2_2.Dispose();
				License2_2 = null;
			}

			if (LicenseName != null)
			{
				LicenseName.Dispose();
				LicenseName = null;
			}

			if (VersionInfo != null)
			{
				VersionInfo.Dispose();
				VersionInfo = null;
			}
		}
	}
}
