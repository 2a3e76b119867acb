using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.DataExport
{
    public enum ExportType
    {
        TimelineActivities
    }

    /// <summary>How exported values are written: the column delimiter and the formats of times and durations.</summary>
    public class ExportSettings
    {
        public ExportSettings(string delimiter, string dateTimeFormat, string durationFormat)
        {
            Delimiter = delimiter;
            DateTimeFormat = dateTimeFormat;
            DurationFormat = durationFormat;
        }

        public string Delimiter { get; }

        public string DateTimeFormat { get; }

        public string DurationFormat { get; }
    }

    /// <summary>An open export; disposing it closes the file.</summary>
    public interface IDataExport : IDisposable
    {
        Task WriteLineAsync(object[] values, CancellationToken cancellationToken);
    }
}
