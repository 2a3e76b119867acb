/*
 * Entry point that records the start time in the static constructor and sets the shared system
 * info before AppKit starts the event loop.
 */
using System;
using AppKit;

using Oblatix.ManicTime.Shared.SystemInformation;

namespace ManicTime.Client.Tracker.Mac
{
	static class MainClass
	{
		static readonly DateTimeOffset ApplicationStartTime;
		static MainClass()
		{
			ApplicationStartTime = DateTimeOffset.Now;
		}

		static void Main(string[] args)
		{
			SystemInfo.Current = new MacSystemInfo(ApplicationStartTime, args);

			NSApplication.Init();
			NSApplication.Main(args);
		}
	}
}
