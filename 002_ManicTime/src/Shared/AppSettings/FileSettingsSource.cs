using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Subjects;
using Oblatix.ManicTime.Shared.Logging;

namespace Oblatix.ManicTime.Shared.AppSettings
{
    /// <summary>
    /// Settings from a JSON file. A missing file gives no settings. A file that can't be read or parsed
    /// throws from the constructor when <paramref name="throwOnError"/> is set; otherwise it is logged and gives no settings.
    /// </summary>
    public class FileSettingsSource : IDynamicSettingsSource
    {
        private readonly string _filePath;
        private readonly bool _throwOnError;
        private readonly Subject<IReadOnlyList<ScopedDynamicSettings>> _subject = new Subject<IReadOnlyList<ScopedDynamicSettings>>();
        private readonly FileSystemWatcher _watcher;

        public FileSettingsSource(string filePath, bool observeChanges = true, bool throwOnError = false)
        {
            // Resolved once, against the current directory at construction, for both reading and
            // watching.
            _filePath = Path.GetFullPath(filePath);
            _throwOnError = throwOnError;
            // Loaded before the watcher exists; throwOnError only makes the constructor throw,
            // because Refresh catches and logs every error.
            Settings = Load();

            var directory = Path.GetDirectoryName(_filePath);
            // A folder that is missing now is never watched, even if it is created later.
            if (observeChanges && Directory.Exists(directory))
            {
                _watcher = new FileSystemWatcher(directory, Path.GetFileName(_filePath));
                // One save can raise several events, and each rereads the file; a read while the
                // file is still being written fails, is logged, and leaves the previous settings
                // in place.
                _watcher.Changed += (_, __) => Refresh();
                _watcher.Created += (_, __) => Refresh();
                _watcher.Deleted += (_, __) => Refresh();
                _watcher.EnableRaisingEvents = true;
            }
        }

        public IReadOnlyList<ScopedDynamicSettings> Settings { get; private set; }

        public void Refresh()
        {
            try
            {
                Settings = Load();
                _subject.OnNext(Settings);
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }

        private IReadOnlyList<ScopedDynamicSettings> Load()
        {
            try
            {
                // A missing file reads as no settings, not as an error.
                var json = File.Exists(_filePath) ? File.ReadAllText(_filePath) : string.Empty;
                // With throwOnError the exception passes this filter and reaches the caller.
                return ScopedDynamicSettings.GlobalList(new DynamicSettings(json));
            }
            catch (Exception ex) when (!_throwOnError)
            {
                ApplicationLog.WriteError($"Settings file {_filePath} could not be read: {ex.Message}");
                return ScopedDynamicSettings.GlobalList(new DynamicSettings());
            }
        }

        public IDisposable Subscribe(IObserver<IReadOnlyList<ScopedDynamicSettings>> observer) => _subject.Subscribe(observer);

        public void Dispose()
        {
            _watcher?.Dispose();
            _subject.Dispose();
        }
    }
}
