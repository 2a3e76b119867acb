/*
 * Exposes a settings file as a single global scope of dynamic settings and pushes each new list to
 * subscribers through a subject. The constructor publishes an empty global list and then reads the
 * file. Each later Refresh re-reads the file under a lock and publishes only when the text differs
 * from the last text read. A missing file reads as an empty string, and nothing is written back.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Subjects;

namespace ManicTime.Mac.AppSettings
{
    public class ReadOnlyFileSettingsSource : IDynamicSettingsSource
    {
        private readonly string _filePath;
        /// <summary>
        /// Last file text turned into settings. It is null until the first Refresh, so that read
        /// always publishes: even a missing file gives an empty string, which differs from null.
        /// </summary>
        private string _settingsContent = null;

        public IReadOnlyList<ScopedDynamicSettings> Settings
        {
            get => _settings;
            private set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                // Publishes only when a different list instance is assigned, and Refresh always
                // builds a new list. Skipping unchanged files therefore depends on the text
                // comparison in Refresh.
                if (!ReferenceEquals(_settings, value))
                {
                    _settings = value;
                    _subject.OnNext(value);
                }
            }
        }

        private readonly object _syncRoot = new object();
        private IReadOnlyList<ScopedDynamicSettings> _settings;
        private readonly Subject<IReadOnlyList<ScopedDynamicSettings>> _subject = new Subject<IReadOnlyList<ScopedDynamicSettings>>();

        public ReadOnlyFileSettingsSource(string filePath)
        {
            _filePath = filePath;
            Settings = ScopedDynamicSettings.GlobalList(new DynamicSettings());
            Refresh();
        }

        public IDisposable Subscribe(IObserver<IReadOnlyList<ScopedDynamicSettings>> observer) => _subject.Subscribe(observer);
        public void Dispose() => _subject.Dispose();

        public void Refresh()
        {
            string settingsContent;
            lock (_syncRoot)
            {
                settingsContent = string.Empty;
                // The content stays empty when the file does not exist, which yields settings
                // built from an empty string.
                IOHelper.PerformIOActionWithRetry(() => {
                    if (File.Exists(_filePath))
                        settingsContent = File.ReadAllText(_filePath);
                });

                if (settingsContent == _settingsContent)
                    return;

                _settingsContent = settingsContent;
                Settings = ScopedDynamicSettings.GlobalList(new DynamicSettings(settingsContent));
            }
        }
    }
}
