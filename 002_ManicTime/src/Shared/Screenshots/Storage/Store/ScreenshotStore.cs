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
    }
}
