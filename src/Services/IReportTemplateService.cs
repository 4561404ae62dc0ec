using System.Collections.Generic;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
    /// <summary>
    /// The IReportTemplateService interface.
    /// </summary>
    public interface IReportTemplateService
    {

        /// <summary>
        /// Gets the by identifier asynchronous.
        /// </summary>
        /// <param name="templateId">The template identifier.</param>
        /// <returns></returns>
        Task<ReportTemplate> GetByIdAsync(string templateId);

        /// <summary>
        /// Searches the asynchronous.
        /// </summary>
        /// <param name="keywords">The keywords.</param>
        /// <param name="parentFolder">Search only a special folder where parentFolder contains value otherwise search all templates</param>
        /// <returns>list of SimpleReportTemplate objects.</returns>
        Task<IEnumerable<ReportTemplate>> SearchAsync(string[] keywords, string parentFolder = null);
        /// <summary>
        /// Gets all asynchronous.
        /// </summary>
        /// <returns>list of SimpleReportTemplate objects.</returns>
        Task<IEnumerable<ReportTemplate>> GetAllAsync();

        /// <summary>
        /// Gets the reportTemplates that where used last time.
        /// </summary>
        /// <param name="maxResults">The maximum of results.</param>
        /// <param name="maxDays">Since number of days.</param>
        /// <returns>Task&lt;IEnumerable&lt;SimpleReportTemplate&gt;&gt;.</returns>
        Task<IEnumerable<ReportTemplate>> GetRecentlyUsedAsync(int maxResults = -1, int maxDays = -1);

        /// <summary>
        /// Creates a Report template
        /// </summary>
        /// <param name="projectType">Defines the template to be created.</param>
        /// <returns>ReportTemplate.</returns>
        ReportTemplate NewTemplate(ReportProjectType projectType);

        /// <summary>
        /// Deletes a report template
        /// </summary>
        /// <param name="templateID">The template identifier.</param>
        /// <returns></returns>
        Task DeleteTemplateAsync(string templateID);
    }
}
