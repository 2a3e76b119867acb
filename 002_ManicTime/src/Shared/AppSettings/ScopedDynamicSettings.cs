using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatix.ManicTime.Shared.AppSettings
{
    public enum SettingsScope
    {
        Global
    }

    public class ScopedDynamicSettings
    {
        public ScopedDynamicSettings(SettingsScope scope, DynamicSettings settings)
        {
            Scope = scope;
            Settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public SettingsScope Scope { get; }

        public DynamicSettings Settings { get; }

        /// <summary>
        /// A one-entry list, the shape GlobalSingle expects.
        /// </summary>
        public static IReadOnlyList<ScopedDynamicSettings> GlobalList(DynamicSettings settings)
            => new[] { new ScopedDynamicSettings(SettingsScope.Global, settings) };
    }

    public static class ScopedDynamicSettingsExtensions
    {
        public static DynamicSettings GlobalSingle(this IReadOnlyList<ScopedDynamicSettings> settings)
            => settings.Single(s => s.Scope == SettingsScope.Global).Settings;
    }

    /// <summary>A read-only source of settings; it pushes its new settings each time they change.</summary>
    public interface IDynamicSettingsSource : IObservable<IReadOnlyList<ScopedDynamicSettings>>, IDisposable
    {
        IReadOnlyList<ScopedDynamicSettings> Settings { get; }
    }
}
