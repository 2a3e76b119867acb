using System;
using System.Globalization;
using System.IO;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Screenshots.Storage.Store
{
    public class ScreenshotStore
    {
        private readonly GlobalAppSettings _appSettings;

        public ScreenshotStore(GlobalAppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        /// <summary>The local screenshot folder: "Screenshots" in the data folder.</summary>
        public string GetRootDirectory() => Path.Combine(_appSettings.GetSnapshot().DataDir(), "Screenshots");

        /// <summary>The JPEG file for a screenshot taken at the time, named after it; the root folder is created when missing.</summary>
        public string GetNewScreenshotPath(DateTimeOffset time)
            => Path.Combine(Directory.CreateDirectory(GetRootDirectory()).FullName, time.ToString("yyyy-MM-dd_HH-mm-ss", CultureInfo.InvariantCulture) + ".jpg");
    }
}
