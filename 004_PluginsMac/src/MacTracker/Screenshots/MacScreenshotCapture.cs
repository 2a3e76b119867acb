using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;
using ManicTime.Client.Tracker.Screenshots.Capture;
using Oblatix.ManicTime.Shared.UserSettings.Dto.Common;

namespace Plugins.Mac.MacTracker.Screenshots
{
    /// <summary>Captures the main screen, or the union of all screens, as a JPEG file.</summary>
    public class MacScreenshotCapture : IScreenshotCapture
    {
        public void Capture(ScreenCaptureMode captureMode, int quality, string filePath)
        {
            var bounds = captureMode == ScreenCaptureMode.AllScreens ? CGRect.Infinite : NSScreen.MainScreen.Frame;
            using var image = CGImage.ScreenImage(0, bounds, CGWindowListOption.OnScreenOnly, CGWindowImageOption.Default)
                              ?? throw new IOException("The screen could not be captured.");
            using var bitmap = new NSBitmapImageRep(image);
            var properties = NSDictionary.FromObjectAndKey(NSObject.FromObject(quality / 100.0), NSBitmapImageRep.CompressionFactor);
            using var data = bitmap.RepresentationUsingTypeProperties(NSBitmapImageFileType.Jpeg, properties);
            if (!data.Save(filePath, false, out var error))
                throw new IOException($"The screenshot could not be saved to {filePath}: {error}");
        }
    }
}
