/*
 * Checks whether the process may capture the screen and, when it may not, asks macOS to request
 * that permission from the user.
 */
namespace ManicTime.Mac.Screenshots;

public class CheckScreenshotsPermissions
{
    //https://developer.apple.com/documentation/coregraphics/1456122-cgpreflightscreencaptureaccess
    public static void CanTakeScreenshot()
    {
        bool canRecord = Plugins.Mac.FoundationFunctions.CGPreflightScreenCaptureAccess();
        if (!canRecord)
        {
            Plugins.Mac.FoundationFunctions.CGRequestScreenCaptureAccess();
        }
    }
}
