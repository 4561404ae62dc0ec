using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
    /// <summary>
    /// IManagementService
    /// </summary>
    public interface IManagementService
    {

        /// <summary>
        /// Gets the report template folders asynchronous.
        /// </summary>
        /// <returns>Task&lt;TemplateFolder&gt;.</returns>
        Task<TemplateFolder> GetReportTemplateFoldersAsync();

        /// <summary>
        /// Gets the datasource folders asynchronous.
        /// </summary>
        /// <returns>Task&lt;DatasourceFolder&gt;.</returns>
        Task<DatasourceFolder> GetDatasourceFoldersAsync();

        /// <summary>
        /// Gets the messages asynchronous.
        /// </summary>
        /// <param name="messageType">Type of the message.</param>
        /// <returns>List&lt;Message&gt;.</returns>
        Task<IEnumerable<Message>> GetMessages(MessageType messageType);

        /// <summary>
        /// Exports asynchronous the specified password.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <returns>Stream.</returns>
        Task<Stream> Export(string password = "");

        /// <summary>
        /// Exports the stiff asynchronous.
        /// </summary>
        /// <param name="templates">The templates, can be null =&gt; all appropriate templates will be exported.</param>
        /// <param name="password">The password.</param>
        /// <returns>Task&lt;Stream&gt;.</returns>
        Task<Stream> Export(List<string> templates, string password = "");

        /// <summary>
        /// Imports the asynchronous.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="password">The password.</param>
        /// <returns>Task.</returns>
        Task<ImportResult> Import(Stream stream, string password = "");

        /// <summary>
        /// Imports the asynchronous.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="request">The request.</param>
        /// <returns>Task.</returns>
        Task<ImportResult> Import(Stream stream, ImportRequest request);


    }
}
