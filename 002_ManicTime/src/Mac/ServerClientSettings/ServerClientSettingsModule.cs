/*
 * Registers the Mac initializer with Autofac as the single shared
 * IServerClientSettingsInitializer.
 */
using Autofac;
using ManicTime.Client.ServerClientSettings;

namespace ManicTime.Mac.ServerClientSettings;
internal class ServerClientSettingsModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<MacServerClientSettingsInitializer>().As<IServerClientSettingsInitializer>().SingleInstance();
	}
}
