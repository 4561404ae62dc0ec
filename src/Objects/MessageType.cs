namespace evrilix.ReportServer.ClientApi.Objects
{
    /// <summary>
    /// Enum MessageType
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// Message is used for developmental purpose
        /// </summary>
        Debug,
        /// <summary>
        /// Message gives information about daily operation
        /// </summary>
        Information,
        /// <summary>
        /// Message contains a warning.
        /// </summary>
        Warning,
        /// <summary>
        /// Message contains an error.
        /// </summary>
        Error,
        /// <summary>
        /// Message contains a health issue.
        /// </summary>
        HealthIssue,
    }
}
