namespace evrilix.ReportServer.ClientApi.Objects
{
    /// <summary>
    /// The ReportDataParameterSourceType enum.
    /// </summary>
    public enum ReportDataParameterSourceType
    {
        /// <summary>
        /// The Text type.
        /// </summary>
        Text,
        /// <summary>
        /// The Numeric type.
        /// </summary>
        Numeric,
        /// <summary>
        /// The Date type.
        /// </summary>
        Date,
        /// <summary>
        /// The Boolean type.
        /// </summary>
        Boolean,
    }
}
