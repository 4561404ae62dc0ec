using System.Collections.Generic;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
    /// <summary>
    /// The IExportProfileService interface.
    /// </summary>
    public partial interface IExportProfileService
    {
        /// <summary>
        /// Gets all asynchronous.
        /// </summary>
        /// <returns>list of ExportProfile objects.</returns>
        Task<IEnumerable<ExportProfile>> GetAllForExportAsync();
        /// <summary>
        /// Gets all asynchronous.
        /// </summary>
        /// <returns>list of PrintOnServerProfile objects.</returns>
        Task<IEnumerable<PrintOnServerProfile>> GetAllForPrintOnServerAsync();
    }
}
