/*
 * Holds global settings in memory, starting from the given settings with "_override" set to
 * "forbid". Update replaces the whole global list with an updated copy of its single global entry
 * and returns that copy.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using System.Reactive.Subjects;

namespace ManicTime.Mac.AppSettings
{
    public class RuntimeSettingsSource : MemorySettingsSource
    {
        public RuntimeSettingsSource(DynamicSettings settings)
          : base(settings)
        {
            Settings = new[]
            {
                new ScopedDynamicSettings(
                    SettingsScope.Global,
                    Settings.GlobalSingle().Update("_override", "forbid")),
            };
        }

        public DynamicSettings Update(string path, object value)
        {
            var updated = Settings.GlobalSingle().Update(path, value);
            Settings = ScopedDynamicSettings.GlobalList(updated);
            return updated;
        }
    }
}
