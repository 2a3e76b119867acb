using System;
using Oblatix.ManicTime.Shared.UserSettings.Dto.Common;

namespace Oblatix.ManicTime.Shared.Screenshots.Settings
{
    /// <summary>How the tracker takes screenshots ("tracking.screenshots.settings.*").</summary>
    public class TrackerScreenshotSettings
    {
        public TrackerScreenshotSettings(ScreenCaptureMode captureMode, string format, int quality, int resolutionScale,
            TimeSpan interval, bool doNotObserveApplicationChange, bool tooltipDisplay, string[] processWhitelist, string[] processBlacklist)
        {
            CaptureMode = captureMode;
            Format = format;
            Quality = quality;
            ResolutionScale = resolutionScale;
            Interval = interval;
            DoNotObserveApplicationChange = doNotObserveApplicationChange;
            TooltipDisplay = tooltipDisplay;
            ProcessWhitelist = processWhitelist;
            ProcessBlacklist = processBlacklist;
        }

        public ScreenCaptureMode CaptureMode { get; }

        /// <summary>The image file type, e.g. "jpg".</summary>
        public string Format { get; }

        /// <summary>Image quality, 1 to 100.</summary>
        public int Quality { get; }

        /// <summary>The image size in percent of the screen's.</summary>
        public int ResolutionScale { get; }

        public TimeSpan Interval { get; }

        /// <summary>When true, a change of the active application does not trigger a screenshot.</summary>
        public bool DoNotObserveApplicationChange { get; }

        public bool TooltipDisplay { get; }

        /// <summary>Process names to capture (empty: all); the blacklist's are never captured.</summary>
        public string[] ProcessWhitelist { get; }

        public string[] ProcessBlacklist { get; }
    }
}
