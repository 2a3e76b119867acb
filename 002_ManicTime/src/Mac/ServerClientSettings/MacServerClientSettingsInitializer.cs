/*
 * Fetches client settings from the server, giving the request five seconds before moving on. If
 * the request fails with 401, it records the authentication types the server offered, opens the
 * configuration wizard in server mode and waits for a license-window-closed event. After that it
 * checks whether settings were saved. The result says whether startup may continue: false on
 * cancellation, or when server settings are forced and none could be obtained. If the five seconds
 * run out first, the result is true and the fetch keeps running in the background.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using ManicTime.Client.ServerCommunication.V3;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.AsyncHelpers;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Http;
using ManicTime.Client.Licensing.LicenseWindowPublishing;
using ManicTime.Client.ServerClientSettings;
using ManicTime.Client.ConfigurationWizard.Configuration;
using ConfigurationState = ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ServerCommunication;

namespace ManicTime.Mac.ServerClientSettings
{
	internal class MacServerClientSettingsInitializer : IServerClientSettingsInitializer
	{
		private readonly GlobalAppSettings _appSettings;
		private readonly ILogger<InitializeServerClientSettingsStartupService> _logger;
		private readonly ServerClientSettingsService _serverClientSettingsService;
		private readonly ConfigurationWizard.ConfigurationWizardWindowController _configurationWizardWindowController;
		private readonly IObservable<LicenseWindowClosedEvent> _licenseWindowClosedObservable;
		private readonly ServerUnauthorizedAuthenticationTypesCache _serverUnauthorizedAuthenticationTypesCache;
		public MacServerClientSettingsInitializer(
		GlobalAppSettings appSettings,
		ILogger<InitializeServerClientSettingsStartupService> logger,
		ServerClientSettingsService serverClientSettingsService,
		ConfigurationWizard.ConfigurationWizardWindowController configurationWizardWindowController,
		IObservable<LicenseWindowClosedEvent> licenseWindowClosedObservable,
		ServerUnauthorizedAuthenticationTypesCache serverUnauthorizedAuthenticationTypesCache)
		{
			_appSettings = appSettings;
			_logger = logger;
			_serverClientSettingsService = serverClientSettingsService;
			_configurationWizardWindowController = configurationWizardWindowController;
			_licenseWindowClosedObservable = licenseWindowClosedObservable;
			_serverUnauthorizedAuthenticationTypesCache = serverUnauthorizedAuthenticationTypesCache;
		}
		public async Task<bool> InitializeServerClientSettingsAsync(bool serverSettingsForced, CancellationToken cancellationToken)
		{
			// The fetch starts here, and the timeout below does not cancel it.
			var settingsTask = GetSettingsAndSave(cancellationToken);
			// The delay also ends early, as cancelled, when the token fires.
			var completedTask = await Task.WhenAny(settingsTask, Task.Delay(TimeSpan.FromSeconds(5d), cancellationToken));
			// This covers a token cancelled during the delay as well as a fetch that ended
			// cancelled.
			if (completedTask.IsCanceled)
			{
				ConsoleWriter.Error("Failed to initialize Client settings from server.");
				return false;
			}
			// Only a fetch that finished first and faulted is handled further, and a timeout falls
			// through to true.
			if (completedTask == settingsTask && settingsTask.Exception != null)
			{
				// GetBaseException unwraps the AggregateException to the exception thrown inside
				// the fetch.
				Exception baseException = settingsTask.Exception.GetBaseException();
				if (baseException is HttpStatusCodeException { StatusCode: HttpStatusCode.Unauthorized } httpStatusCodeException)
				{
					_serverUnauthorizedAuthenticationTypesCache.UpdateAuthenticationTypes(httpStatusCodeException.Headers.GetAuthenticationTypes());
					using ManualResetEvent closedHandler = new ManualResetEvent(initialState: false);
					using (_licenseWindowClosedObservable.Subscribe(delegate
					{
						closedHandler.SafeSet();
					}))
					{
						// The window opens only after subscribing, so a close that comes quickly
						// is still caught.
						_configurationWizardWindowController.ShowWindow(ConfigurationState.ConfigurationMode.Server, ConfigurationState.ConfigurationOpenReason.ServerAuthenticationFailed, ManicTime.Client.Licensing.LicenseStatus.Undefined, null);
						// There is no timeout, so only the event or the cancellation token ends
						// this wait.
						await closedHandler.WaitOneAsync(Timeout.InfiniteTimeSpan, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
					}
					bool hasServerClientSettings = _appSettings.GetSnapshot().Get("serverClientSettings") != null;
					if (!hasServerClientSettings)
					{
						ConsoleWriter.Error("Failed to initialize Client settings from server.");
					}
					// For example, forced with no saved settings gives false, while not forced
					// always gives true here.
					return !serverSettingsForced || hasServerClientSettings;
				}
				// Faults other than 401 block startup only when server settings are forced.
				if (serverSettingsForced && completedTask.IsFaulted)
				{
					ConsoleWriter.Error("Failed to initialize Client settings from server.");
					return false;
				}
			}
			return true;
		}

		private async Task GetSettingsAndSave(CancellationToken cancellationToken)
		{
			try
			{
				await _serverClientSettingsService.UpdateClientSettings(null, cancellationToken).ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				// Logging before rethrowing records the failure even when the caller has already
				// moved on after the timeout.
				_logger.LogError(0, ex, null);
				throw;
			}
		}
	}
}
