using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.DataExport;

namespace ManicTime.Client.DataExport
{
    public static class ExportSettingsExtensions
    {
        /// <summary>
        /// Arguments follow ExportSettings' order: delimiter, date-time format, duration format.
        /// Their defaults are set in SetClientDefaults.
        /// </summary>
        public static ExportSettings GetExportSettings(this IGlobalAppSettingsSnapshot snapshot)
            => new ExportSettings(
                snapshot.Get<string>("export.delimiter"),
                snapshot.Get<string>("export.dateTimeFormat"),
                snapshot.Get<string>("export.durationFormat"));
    }
}
