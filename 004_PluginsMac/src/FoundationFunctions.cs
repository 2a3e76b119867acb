using System.Runtime.InteropServices;

namespace Plugins.Mac
{
    /// <summary>
    /// CoreGraphics entry points, called through P/Invoke. Both return a C bool, one byte wide.
    /// </summary>
    public static class FoundationFunctions
    {
        [DllImport("/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics", EntryPoint = "CGPreflightScreenCaptureAccess")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CGPreflightScreenCaptureAccess();

        [DllImport("/System/Library/Frameworks/CoreGraphics.framework/CoreGraphics", EntryPoint = "CGRequestScreenCaptureAccess")]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CGRequestScreenCaptureAccess();
    }
}
