using System.Collections.Generic;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
    /// <summary>
    /// The IExportService interface.
    /// </summary>
    public partial interface IExportService
    {
        /// <summary>
        /// Prepare an export
        /// </summary>
        /// <param name="reportTemplateId">The reportTemplate id.</param>
        /// <param name="exportProfileId">The exportProfile id.</param>
        /// <returns>PreparedReport.</returns>
        PreparedReport PrepareExport(string reportTemplateId, string exportProfileId = null);


        /// <summary>
        /// Gets the choices of parameter asynchronous.
        /// </summary>
        /// <param name="templateID">The templateID.</param>
        /// <param name="parameterGuid">The parameter unique identifier.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="parentParent">The parent parent.</param>
        /// <returns></returns>
        Task<IEnumerable<Choice>> GetChoicesOfParameterAsync(string templateID, string parameterGuid, string parent, string parentParent = null) ;

    }
}
