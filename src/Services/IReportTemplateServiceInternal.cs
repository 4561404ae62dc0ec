using System.Collections.Generic;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
    /// <summary>
    /// The IReportTemplateServiceInternal interface.
    /// </summary>
    internal interface IReportTemplateServiceInternal: IReportTemplateService
    {

        /// <summary>
        /// Updates a ReportTemplate on the Server
        /// </summary>
        /// <param name="template">The template.</param>
        /// <returns></returns>
        Task<ReportTemplate> UpdateTemplateAsync(ReportTemplate template);

        /// <summary>
        /// Creates the template asynchronous.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <returns>Task.</returns>
        Task CreateTemplateAsync(ReportTemplate template);

        /// <summary>
        /// Gets the data sources asynchronous.
        /// </summary>
        /// <param name="templateId">The template identifier.</param>
        /// <returns>Task.</returns>
        Task<IEnumerable<SelectableItem<DataSource>>> GetDataSourcesAsync(string templateId);

        /// <summary>
        /// Sets the data sources asynchronous.
        /// </summary>
        /// <param name="templateId">The template identifier.</param>
        /// <param name="dataSources">The data sources.</param>
        /// <returns>Task.</returns>
        Task SetDataSourcesAsync(string templateId, IEnumerable<DataSource> dataSources);
    }
}
