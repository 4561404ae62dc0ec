namespace evrilix.ReportServer.ClientApi.Objects
{
    /// <summary>
    /// The ReportDataParameterControlType enum.
    /// </summary>
    public enum ReportDataParameterControlType
    {
        /// <summary>
        /// The Text control type.
        /// </summary>
        Text,
        /// <summary>
        /// The Date control type.
        /// </summary>
        Date,
        /// <summary>
        /// The BoolYesNo control type.
        /// </summary>
        BoolYesNo,
        /// <summary>
        /// The BoolTrueFalse control type.
        /// </summary>
        BoolTrueFalse,
        /// <summary>
        /// The DateWithTime control type.
        /// </summary>
        DateWithTime,
    }
}
