using System;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Shared.DataExport.File
{
    public class FileDataExportService
    {
        public Task<IDataExport> OpenAsync(string path, ExportType exportType, ExportSettings settings, CancellationToken cancellationToken)
            => throw new NotImplementedException("Local store, tracking with the plug-ins, off the record, the away window, export to CSV");
    }
}
