namespace evrilix.ReportServer.ClientApi
{
    /// <summary>
    /// Enum UserRights
    /// </summary>
    public enum UserRights
    {
        /// <summary>
        /// Manage settings on server and other persons sessions
        /// </summary>
        ManageSystem,
        /// <summary>
        /// The manageReportTemplates
        /// </summary>
        ManageReportTemplates,
        /// <summary>
        /// The manageDataSources
        /// </summary>
        ManageDataSources,
        /// <summary>
        /// The useTaskPlaner
        /// </summary>
        UseTaskPlaner,
        /// <summary>
        /// Manage report elements
        /// </summary>
        ManageReportElements,
    }
}
