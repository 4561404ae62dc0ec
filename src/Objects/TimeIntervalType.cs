namespace evrilix.ReportServer.ClientApi.Objects
{
    /// <summary>
    /// Enum TimeIntervalType
    /// </summary>
    internal enum TimeIntervalType
    {
        /// <summary>
        /// The once
        /// </summary>
        Once,
        /// <summary>
        /// The by minute
        /// </summary>
        ByMinute,
        /// <summary>
        /// The hourly
        /// </summary>
        Hourly,
        /// <summary>
        /// The daily
        /// </summary>
        Daily,
        /// <summary>
        /// The weekly
        /// </summary>
        Weekly,
        /// <summary>
        /// The monthly
        /// </summary>
        Monthly,
        /// <summary>
        /// The quarterly
        /// </summary>
        Quarterly
    }
}
