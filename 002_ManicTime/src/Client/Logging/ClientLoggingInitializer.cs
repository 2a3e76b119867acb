using System.IO;
using Autofac;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;

namespace ManicTime.Client.Logging
{
    public static class ClientLoggingInitializer
    {
        /// <summary>The log file's name, as the platform gives it to AddClient.</summary>
        internal static string LogName { get; set; } = "ManicTime";

        /// <summary>Once the settings are complete, the log goes to &lt;data folder&gt;/Logs/&lt;log name&gt;.log as well.</summary>
        public static void Initialize(IContainer container)
        {
            var dataDir = container.Resolve<GlobalAppSettings>().GetSnapshot().DataDir();
            ApplicationLog.SetLogFile(Path.Combine(dataDir, "Logs", LogName + ".log"));
        }
    }
}
