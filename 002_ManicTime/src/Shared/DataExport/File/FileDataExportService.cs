using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.DataExport.File
{
    /// <summary>Exports to a CSV file, written with the export settings.</summary>
    public class FileDataExportService
    {
        public Task<IDataExport> OpenAsync(string path, ExportType exportType, ExportSettings settings, CancellationToken cancellationToken)
            => Task.FromResult<IDataExport>(new CsvDataExport(new StreamWriter(path, false, new UTF8Encoding(false)), settings));

        /// <summary>
        /// One line per call: the values joined by the delimiter, times and durations in the settings' formats. A value
        /// holding the delimiter, a quote or a line break is quoted, its quotes doubled.
        /// </summary>
        private sealed class CsvDataExport : IDataExport
        {
            private readonly StreamWriter _writer;
            private readonly ExportSettings _settings;

            public CsvDataExport(StreamWriter writer, ExportSettings settings)
            {
                _writer = writer;
                _settings = settings;
            }

            public Task WriteLineAsync(object[] values, CancellationToken cancellationToken)
                => _writer.WriteLineAsync(string.Join(_settings.Delimiter, values.Select(Format)).AsMemory(), cancellationToken);

            public void Dispose() => _writer.Dispose();

            private string Format(object value)
            {
                var text = value switch
                {
                    null => string.Empty,
                    DateTime time => time.ToString(_settings.DateTimeFormat, CultureInfo.InvariantCulture),
                    DateTimeOffset time => time.ToString(_settings.DateTimeFormat, CultureInfo.InvariantCulture),
                    TimeSpan duration => duration.ToString(_settings.DurationFormat, CultureInfo.InvariantCulture),
                    IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
                    _ => value.ToString()
                };
                return text.IndexOfAny((_settings.Delimiter + "\"\r\n").ToCharArray()) >= 0 ? $"\"{text.Replace("\"", "\"\"")}\"" : text;
            }
        }
    }
}
