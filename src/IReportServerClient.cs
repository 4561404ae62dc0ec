using evrilix.ReportServer.ClientApi.Services;

namespace evrilix.ReportServer.ClientApi
{
    /// <summary>
    /// The IReportServerClient interface.
    /// Cares about authentication agains Server and provides special servces. 
    /// </summary>
    public interface IReportServerClient
    {
        /// <summary>
        /// Gets the reportTemplates.
        /// </summary>
        IReportTemplateService ReportTemplates { get; }

        /// <summary>
        /// Gets the reportTasks.
        /// </summary>
        IReportTaskService ReportTasks { get; }

        /// <summary>
        /// Gets the exporter Service.
        /// </summary>
        IExportService Exporter { get; }

        /// <summary>
        /// Gets the management.
        /// </summary>
        IManagementService Management { get; }

        /// <summary>
        /// Gets the data sources.
        /// </summary>
        IDataSourceService DataSources { get; }

        /// <summary>
        /// Gets the export profiles.
        /// </summary>
        IExportProfileService ExportProfiles { get; }

        /// <summary>
        /// Determines whether this client has permission to a given operation
        /// </summary>
        /// <param name="right">The right.</param>
        /// <returns>true, if this client is permittedd to invoke the given operation, otherwise false</returns>
        bool HasPermissionTo(UserRights right);
    }
}
