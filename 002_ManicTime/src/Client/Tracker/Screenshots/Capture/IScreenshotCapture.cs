using Oblatix.ManicTime.Shared.UserSettings.Dto.Common;

namespace ManicTime.Client.Tracker.Screenshots.Capture
{
    /// <summary>Takes a screenshot through the platform.</summary>
    public interface IScreenshotCapture
    {
        /// <summary>Writes a JPEG image of the screens that the mode names, at the quality (1 to 100), to the file.</summary>
        void Capture(ScreenCaptureMode captureMode, int quality, string filePath);
    }
}
