/*
 * Declares P/Invoke bindings into the macOS IOKit and ApplicationServices frameworks, loaded by
 * absolute framework path, plus one wrapper. IOKit registry objects are passed as uint handles and
 * Core Foundation references as nint. Objects obtained from the registry calls need
 * IOObjectRelease, and CF values from IORegistryEntryCreateCFProperty follow Core Foundation
 * create-rule ownership.
 */
using System.Runtime.InteropServices;

namespace ManicTime.Mac
{
	internal class NativeFunctions
	{
		[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOServiceGetMatchingService")]
		internal static extern uint IOServiceGetMatchingService(uint mainPort, nint matching);

		[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOServiceMatching")]
		internal static extern nint IOServiceMatching([MarshalAs(UnmanagedType.LPStr)] string name);

		[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IORegistryEntryCreateCFProperty")]
		internal static extern nint IORegistryEntryCreateCFProperty(uint entry, nint key, nint allocator, uint options);

		[DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOObjectRelease")]
		internal static extern int IOObjectRelease(uint @object);

		[DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices", EntryPoint = "AXAPIEnabled")]
		internal static extern bool AXAPIEnabled();

		[DllImport("/System/Library/Frameworks/ApplicationServices.framework/ApplicationServices", EntryPoint = "AXIsProcessTrustedWithOptions")]
		internal static extern bool AXIsProcessTrustedWithOptions(nint options);

		/// <summary>
		/// Passing nint.Zero as the options dictionary leaves out the prompt option, so the call
		/// only reports whether the process is trusted for accessibility and does not ask the user
		/// to grant it.
		/// </summary>
		internal static bool IsProcessTrustedWithOptions()
		{
			return AXIsProcessTrustedWithOptions(nint.Zero);
		}
	}
}
