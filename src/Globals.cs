namespace evrilix.ReportServer.ClientApi
{
    /// <summary>
    /// Constants shared by the client objects and services.
    /// </summary>
    public static class Globals
    {
        /// <summary>
        /// Placeholder id of objects that are not yet created on the server.
        /// </summary>
        public const string NULL_GUID = "00000000-0000-0000-0000-000000000000";
    }
}
