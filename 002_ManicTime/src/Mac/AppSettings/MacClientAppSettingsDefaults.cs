/*
 * Supplies the macOS default settings. An extension method first applies the shared client
 * defaults. It then overrides a fixed set of keys: the data directory goes under
 * Library/Application Support/ManicTime inside the folder returned for MyDocuments, and plugin
 * caching, screenshot handling and sleep-prevention tracking are adjusted.
 */
using ManicTime.Client;
using Oblatix.ManicTime.Shared.AppSettings;
using System;
using System.IO;

namespace ManicTime.Mac.AppSettings
{
    public static class MacClientAppSettingsDefaults
    {
        public static void SetMacClientDefaults(this GlobalAppSettings appSettings)
        {
            var library = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Library");

            // Runs before the Update chain so the chain starts from the shared client defaults and
            // its values replace those for the listed keys.
            appSettings.SetClientDefaults();
            appSettings.Defaults = appSettings.Defaults
                .Update("paths.dataDir", Path.Combine(library, "Application Support", "ManicTime"))
                .Update("plugins.cacheEnabled", false)
                .Update("screenshotsStorage.observeFileChanges", false)
                .Update("tracking.screenshots.assertBounds", false)
                .Update("tracking.screenshots.deleteAfterSync", true)
                .Update("tracking.screenshots.delayCaptureAfterFocus", 5000)
                .Update("tracking.screenshots.settings.tooltipDisplay", false)
                .Update("tracking.observeApplicationPreventingSleep", true)
                .Update("features.screenshots", true);
        }
    }
}
