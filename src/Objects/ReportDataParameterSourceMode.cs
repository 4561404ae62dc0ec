namespace evrilix.ReportServer.ClientApi.Objects
{
    /// <summary>
    /// The ReportDataParameterSourceMode enum.
    /// </summary>
    public enum ReportDataParameterSourceMode
    {
        /// <summary>
        /// The Database mode.
        /// </summary>
        Database,
        /// <summary>
        /// The Choice mode.
        /// </summary>
        Choice,
        /// <summary>
        /// The EditableText mode.
        /// </summary>
        EditableText,
    }
}
