using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Oblatix.ManicTime.Shared.SystemInformation
{
    /// <summary>Facts about the running program; Current is set once, before anything else starts.</summary>
    public abstract class SystemInfo
    {
        public static SystemInfo Current { get; set; }

        public abstract DateTimeOffset ApplicationStartTime { get; }

        public abstract string[] CommandLineArguments { get; }

        public abstract string UserName { get; }

        public abstract string MachineName { get; }

        public abstract string OperatingSystem { get; }

        public abstract Version ApplicationVersion { get; }

        public abstract string ApplicationName { get; }
    }

    /// <summary>A null argument is read from the running process.</summary>
    public class DotnetCoreSystemInfo : SystemInfo
    {
        public DotnetCoreSystemInfo(DateTimeOffset applicationStartTime, string[] commandLineArguments, string userName,
            string machineName, string operatingSystem, Version applicationVersion, string applicationName)
        {
            var entryAssembly = Assembly.GetEntryAssembly()?.GetName();
            ApplicationStartTime = applicationStartTime;
            CommandLineArguments = commandLineArguments ?? Array.Empty<string>();
            UserName = userName ?? Environment.UserName;
            MachineName = machineName ?? Environment.MachineName;
            OperatingSystem = operatingSystem ?? RuntimeInformation.OSDescription;
            ApplicationVersion = applicationVersion ?? entryAssembly?.Version ?? new Version(0, 0);
            ApplicationName = applicationName ?? entryAssembly?.Name;
        }

        public override DateTimeOffset ApplicationStartTime { get; }

        public override string[] CommandLineArguments { get; }

        public override string UserName { get; }

        public override string MachineName { get; }

        public override string OperatingSystem { get; }

        public override Version ApplicationVersion { get; }

        public override string ApplicationName { get; }
    }
}
