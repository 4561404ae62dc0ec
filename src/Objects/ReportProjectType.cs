namespace evrilix.ReportServer.ClientApi.Objects
{
    /// <summary>
    /// The possible List & Label template types
    /// </summary>
    public enum ReportProjectType
    {
        /// <summary>
        /// The default template type
        /// </summary>
        Default = 2,
        /// <summary>
        /// The label template type;
        /// </summary>
        Label = 1,
        /// <summary>
        /// The list template type;
        /// </summary>
        List = 2,
        /// <summary>
        /// The card template type;
        /// </summary>
        Card = 3,
        /// <summary>
        /// The master-detail list template type;
        /// </summary>
        MasterDetailList = 4
    }
}
