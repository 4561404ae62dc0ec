using System.Net.Http;
using evrilix.ReportServer.ClientApi.Services;
using Newtonsoft.Json;

namespace evrilix.ReportServer.ClientApi
{
    /// <summary>
    /// The IReportServerClientInternal interface.
    /// </summary>
    internal interface IReportServerClientInternal
    {
        /// <summary>
        /// Gets the reportTemplates.
        /// </summary>
        IReportTemplateServiceInternal ReportTemplates { get; }

        /// <summary>
        /// Gets the userGroups.
        /// </summary>
        IUserGroupServiceInternal UserGroups { get; }

        /// <summary>
        /// Gets and sets the dataSources. 
        /// </summary>
        IDataSourceServiceInternal DataSources { get; }

        /// <summary>
        /// Gets and sets the reportTasks. 
        /// </summary>
        IReportTaskServiceInternal ReportTasks { get; }

        /// <summary>
        /// Gets the exporter. Exporting reporttemplates 
        /// </summary>
        IExportServiceInternal Exporter { get; }

        /// <summary>
        /// Gets the management.
        /// </summary>
        IManagementServiceInternal Management { get; }

        /// <summary>
        /// Gets the exportProfiles.
        /// </summary>
        IExportProfileServiceInternal ExportProfiles { get; }

        /// <summary>
        /// Gets the repositories.
        /// </summary>
        IRepositoryServiceInternal Repository { get; }

        /// <summary>
        /// Builds a request for a path relative to the server; query is optional and can stay null
        /// when the call has no query string. The message is only created here, not sent, so the
        /// caller owns it and must send and dispose it.
        /// </summary>
        HttpRequestMessage CreateRequest(HttpMethod method, string relativeUri, string query = null);

        /// <summary>
        /// One shared settings object, so every service reads and writes server JSON the same way
        /// instead of each configuring its own.
        /// </summary>
        JsonSerializerSettings DefaultJsonSerializerSettings { get; }
    }

}
