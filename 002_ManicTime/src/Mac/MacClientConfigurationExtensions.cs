/*
 * Registers the HTTP client factory and then the shared client services, passing the settings,
 * command-line arguments and log name through. It returns the same collection for chaining.
 */
using Oblatix.ManicTime.Shared.AppSettings;
using ManicTime.Client;
using Microsoft.Extensions.DependencyInjection;

namespace ManicTime.Mac
{
    public static class MacClientConfigurationExtensions
    {
		public static IServiceCollection AddMacClient(
			this IServiceCollection services,
			GlobalAppSettings appSettings,
			string[] commandArgs,
			string logName)
			=> services
				.AddHttpClient()
				.AddClient(appSettings, commandArgs, logName);
	}
}
