using AppKit;
using Foundation;
using System.CodeDom.Compiler;
using System;
using Oblatix.ManicTime.Shared;

namespace ManicTime.Mac;

partial class MainMenuPopupController
{
	[Outlet]
	NSMenuItem btnEnableAwayNotifications { get; set; }

	[Outlet]
	NSPopUpButton btnPopUpOffTheRecord { get; set; }

	[Outlet]
	NSMenuItem btnPreferences { get; set; }

	[Outlet]
	NSButton btnVersionInfo { get; set; }

	[Outlet]
	NSMenuItem menuAbout { get; set; }

	[Outlet]
	NSMenuItem menuChangeLicense { get; set; }

	[Outlet]
	NSMenuItem menuConfigureServer { get; set; }

	[Outlet]
	NSMenuItem menuExport { get; set; }

	[Outlet]
	NSMenuItem menuItemOffTheRecordState { get; set; }

	[Outlet]
	NSMenuItem menuOpenDataFolder { get; set; }

	[Outlet]
	NSMenuItem menuPreferences { get; set; }

	[Outlet]
	NSView ServerStatusView { get; set; }

	[Action ("OnAbout:")]
	partial void OnAbout (Foundation.NSObject sender);

	[Action ("OnChangeLicense:")]
	partial void OnChangeLicense (Foundation.NSObject sender);

	[Action ("OnConfigureServer:")]
	partial void OnConfigureServer (Foundation.NSObject sender);

	[Action ("OnEnableAwayNotifications:")]
	partial void OnEnableAwayNotifications (Foundation.NSObject sender);

	[Action ("OnExportDataToFile:")]
	partial void OnExportDataToFile (Foundation.NSObject sender);

	[Action ("OnOffTheRecord:")]
	partial void OnOffTheRecord (Foundation.NSObject sender);

	[Action ("OnOffTheRecordForFifteenMinutes:")]
	partial void OnOffTheRecordForFifteenMinutes (Foundation.NSObject sender);

	[Action ("OnOffTheRecordForOneHour:")]
	partial void OnOffTheRecordForOneHour (Foundation.NSObject sender);

	[Action ("OnOffTheRecordUntilTomorrow:")]
	partial void OnOffTheRecordUntilTomorrow (Foundation.NSObject sender);

	[Action ("OnOpenDataFolder:")]
	partial void OnOpenDataFolder (Foundation.NSObject sender);

	[Action ("OnPreferences:")]
	partial void OnPreferences (Foundation.NSObject sender);

	[Action ("OnQuit:")]
	partial void OnQuit (Foundation.NSObject sender);

	[Action ("OnVersionButtonClick:")]
	partial void OnVersionButtonClick (Foundation.NSObject sender);
	
	void ReleaseDesignerOutlets ()
	{
		if (btnEnableAwayNotifications != null) {
			btnEnableAwayNotifications.Dispose ();
			btnEnableAwayNotifications = null;
		}

		if (btnPopUpOffTheRecord != null) {
			btnPopUpOffTheRecord.Dispose ();
			btnPopUpOffTheRecord = null;
		}

		if (btnPreferences != null) {
			btnPreferences.Dispose ();
			btnPreferences = null;
		}

		if (btnVersionInfo != null) {
			btnVersionInfo.Dispose ();
			btnVersionInfo = null;
		}

		if (menuAbout != null) {
			menuAbout.Dispose ();
			menuAbout = null;
		}

		if (menuChangeLicense != null) {
			menuChangeLicense.Dispose ();
			menuChangeLicense = null;
		}

		if (menuConfigureServer != null) {
			menuConfigureServer.Dispose ();
			menuConfigureServer = null;
		}

		if (menuExport != null) {
			menuExport.Dispose ();
			menuExport = null;
		}

		if (menuItemOffTheRecordState != null) {
			menuItemOffTheRecordState.Dispose ();
			menuItemOffTheRecordState = null;
		}

		if (menuOpenDataFolder != null) {
			menuOpenDataFolder.Dispose ();
			menuOpenDataFolder = null;
		}

		if (menuPreferences != null) {
			menuPreferences.Dispose ();
			menuPreferences = null;
		}

		if (ServerStatusView != null) {
			ServerStatusView.Dispose ();
			ServerStatusView = null;
		}
	}
}
