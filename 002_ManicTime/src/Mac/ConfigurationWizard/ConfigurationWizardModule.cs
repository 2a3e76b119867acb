/*
 * Registers the configuration wizard window controller as one shared instance, and its shell view
 * controller as externally owned so Autofac never disposes it.
 */
using Autofac;
using ManicTime.Client.ConfigurationWizard.Configuration;

namespace ManicTime.Mac.ConfigurationWizard;

public class ConfigurationWizardModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<ConfigurationWizardWindowController>().SingleInstance();
		builder.RegisterType<ConfigurationWizardShellViewController>().ExternallyOwned();
	}
}
