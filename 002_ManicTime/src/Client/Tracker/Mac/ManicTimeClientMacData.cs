/*
 * Small platform types: a settings provider that returns a fixed JSON string, and system info
 * built from the current user name with the remaining optional values left null.
 */
using System;

namespace ManicTime.Client.Tracker.Mac
{
	public class MacSerialNumber
	{
	}

	public class ReleaseDateSettings
	{
		public string GetJson()
		{
			return "{\"application\":{\"_releaseDateAllowOverride\":\"forbid\",\"releaseDate\":\"2022-6-1\"}}";
		}
	}

	public class MacSystemInfo : Oblatix.ManicTime.Shared.SystemInformation.DotnetCoreSystemInfo
	{

		public MacSystemInfo(DateTimeOffset applicationStartTime, string[] commandLineArguments)
			: base(applicationStartTime, commandLineArguments, Environment.UserName, null, null, null, null)
		{
		}
	}
}
