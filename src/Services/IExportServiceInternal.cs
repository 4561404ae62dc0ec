using System.Collections.Generic;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
    /// <summary>
    /// IExportServiceInternal Interface
    /// </summary>
    internal partial interface IExportServiceInternal : IExportService
    {
        /// <summary>
        /// Finally exports the preparedDatasourceReport asynchronous.
        /// </summary>
        /// <returns>Task&lt;ExportResult&gt;.</returns>
        Task<ExportResult> ExportAsync(PreparedReport export);

        /// <summary>
        /// Finally prints on printer asynchronous.
        /// </summary>
        /// <returns>Task.</returns>
        Task PrintOnServerAsync(PreparedReport export);

        /// <summary>
        /// Gets report parameters asynchronous.
        /// </summary>
        /// <param name="export">The export.</param>
        /// <returns>Task.</returns>
        Task<IEnumerable<ReportDataParameter>> GetReportParametersAsync(PreparedReport export);
    }
}
