/*
 * Adds four read-only sources to the global settings in a fixed order: in-memory dynamic settings
 * built from the value getRd returns, a tracker settings file in the application directory, a
 * server-client settings source, and a tracker settings file in the data directory. Client logging
 * is then initialized from the container.
 */
using Autofac;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Ioc;
using ManicTime.Client.Licensing;
using ManicTime.Client.Logging;
using ManicTime.Client.ServerClientSettings;
using System;
using System.IO;

namespace ManicTime.Mac.StartupServices
{
    public static class GlobalAppSettingsInitializer
    {
        public static void InitializeSettings(this GlobalAppSettings appSettings, IServiceLocator serviceLocator, Func<string> getRd)
        {
            appSettings.AddReadOnlySource(new MemorySettingsSource(new DynamicSettings(getRd())));
            appSettings.AddReadOnlySource(new FileSettingsSource(Path.Combine(Paths.ApplicationDir, "ManicTimeTrackerSettings.json")));
            appSettings.AddReadOnlySource(new ServerClientSettingsSource(serviceLocator.GetInstance<ILR>(), appSettings));
            // The snapshot is taken after the first three sources are added, so DataDir is
            // resolved with them in place.
            appSettings.AddReadOnlySource(new FileSettingsSource(Path.Combine(appSettings.GetSnapshot().DataDir(), "ManicTimeTrackerSettings.json")));

            ClientLoggingInitializer.Initialize(serviceLocator.GetInstance<IContainer>());
        }
    }
}
