/*
 * Creates and maintains a per-user launchd agent plist so the app can start at login and be
 * relaunched after a crash. The plist name comes from the last segment of the configured data
 * directory, so instances with different data directories write separate files. On first start,
 * StartAsync writes the plist with RunAtLoad on only when none exists, so a later choice to turn
 * it off survives restarts. SetRunAtLoad always rebuilds the whole file, and GetRunAtLoad reads
 * the flag back from disk.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;
using Foundation;

namespace ManicTime.Client.Tracker.Mac
{
    public class AutoStartupService : IStartupService
    {
        private string _lastPathPart;

        public AutoStartupService(GlobalAppSettings globalAppSettings)
        {
            // With no "paths.dataDir" setting the name falls back to "manictime-debug", giving
            // "com.manictime-debug.mac.start.plist".
            string dataDir = globalAppSettings.GetSnapshot().Get<string>("paths.dataDir") ?? "manictime-debug";
            // Trailing separators are trimmed first, because GetFileName of "/data/mt/" is empty;
            // trimmed, it yields "mt" and the file "com.mt.mac.start.plist".
            _lastPathPart = Path.GetFileName(dataDir.TrimEnd(Path.DirectorySeparatorChar));
        }

        private string GetLaunchAgentFilePath()
        {
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                // This is the location where the .plist needs to be saved
                "Library", "LaunchAgents", "com." + _lastPathPart + ".mac.start.plist");
        }

        public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            // An existing plist means run-at-load was already decided, so it is left untouched.
            if (!File.Exists(GetLaunchAgentFilePath()))
            {
                SetRunAtLoad(true);
            }
            return Task.FromResult(StartupServiceStartResult.Success);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(true);
        }

        public void SetRunAtLoad(bool runAtLoad)
        {
            // The old file is removed first so no keys from a previous version remain in the
            // rebuilt dictionary.
            DeletePList();
            var dict =
                new NSMutableDictionary();

            // The launchd Label is the file name without ".plist", for example "com.mt.mac.start".
            dict.SetValueForKey(NSObject.FromObject(Path.GetFileName(GetLaunchAgentFilePath()).Replace(".plist", "")), new NSString("Label"));
            var args = NSArray.FromNSObjects(new NSString(NSBundle.MainBundle.ExecutablePath));
            dict.SetValueForKey(args, new NSString("ProgramArguments"));
            dict.SetValueForKey(NSObject.FromObject(runAtLoad), new NSString("RunAtLoad"));
            // Under launchd, KeepAlive with Crashed true relaunches the program when it exits
            // abnormally, whatever RunAtLoad is set to.
            var keepAliveDict = NSDictionary.FromObjectAndKey(NSObject.FromObject(true), new NSString("Crashed"));
            dict.SetValueForKey(keepAliveDict, new NSString("KeepAlive"));

            var filePath = GetLaunchAgentFilePath();
            SavePList(dict, filePath);
        }

        public bool GetRunAtLoad()
        {
            // A missing plist counts as off.
            if (!File.Exists(GetLaunchAgentFilePath()))
                return false;

            NSMutableDictionary dict = NSMutableDictionary.FromFile(GetLaunchAgentFilePath());
            // A missing key counts as off, and so does a value whose string form is "0".
            return dict.TryGetValue((NSString)"RunAtLoad", out var runAtLoadObj) && runAtLoadObj.ToString() != "0";
        }

        private void DeletePList()
        {
            try
            {
                File.Delete(GetLaunchAgentFilePath());
            }
            catch (Exception e)
            {
                // Failures are only logged, so SetRunAtLoad still goes on to write the new file.
                ApplicationLog.WriteInfo(e.ToString());
            }
        }

        private static void SavePList(NSDictionary dict, string filePath)
        {
            var data = NSPropertyListSerialization.DataWithPropertyList(dict, NSPropertyListFormat.Xml, out var error);
            // If serialization fails, nothing is written and the old file stays deleted.
            if (error != null)
            {
                ApplicationLog.WriteInfo(error.ToString());
                return;
            }
            // The LaunchAgents folder may not exist yet, so it is created before saving.
            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            }
            // The false argument saves the file non-atomically; save errors are only logged.
            data.Save(filePath, false, out error);
            if (error != null)
            {
                ApplicationLog.WriteInfo(error.ToString());
            }
        }
    }
}
