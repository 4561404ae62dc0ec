using System.Collections.Generic;

namespace evrilix.ReportServer.ClientApi.Objects
{
    /// <summary>
    /// The available data source types in List & Label
    /// </summary>
    public enum DataSourceTypes
    {
        /// <summary>
        /// Unknown or internal data source type.
        /// </summary>
        UnknownOrInternal = 0,
        /// <summary>
        /// The serialized data provider.
        /// </summary>
        SerializedDataProvider = 1
    }
}
