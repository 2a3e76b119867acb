using System;
using System.Collections.Generic;
using System.Reactive.Subjects;

namespace Oblatix.ManicTime.Shared.AppSettings
{
    public class MemorySettingsSource : IDynamicSettingsSource
    {
        /// <summary>
        /// Keeps no last value: subscribers get only lists set after they subscribe, so they read
        /// Settings for the current one.
        /// </summary>
        private readonly Subject<IReadOnlyList<ScopedDynamicSettings>> _subject = new Subject<IReadOnlyList<ScopedDynamicSettings>>();
        private IReadOnlyList<ScopedDynamicSettings> _settings;

        public MemorySettingsSource(DynamicSettings settings)
        {
            _settings = ScopedDynamicSettings.GlobalList(settings ?? new DynamicSettings());
        }

        public IReadOnlyList<ScopedDynamicSettings> Settings
        {
            get => _settings;
            protected set
            {
                // Null is refused before anything is stored or pushed, so Settings is never null.
                _settings = value ?? throw new ArgumentNullException(nameof(value));
                _subject.OnNext(value);
            }
        }

        public IDisposable Subscribe(IObserver<IReadOnlyList<ScopedDynamicSettings>> observer) => _subject.Subscribe(observer);

        public void Dispose() => _subject.Dispose();
    }
}
