using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
    /// <summary>
    /// Interface IDataSourceServiceInternal
    /// </summary>
    internal partial interface IDataSourceServiceInternal: IDataSourceService
    {
        /// <summary>
        /// Updates the data source asynchronous.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <returns>Task.</returns>
        Task UpdateDataSourceAsync(DataSource dataSource);

        /// <summary>
        /// Creates the data source asynchronous.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <returns>Task.</returns>
        Task CreateDataSourceAsync(DataSource dataSource);

        /// <summary>
        /// Sets the configuration asynchronous.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="config">The configuration.</param>
        /// <returns>Task.</returns>
        Task SetConfigurationAsync(DataSource dataSource, DataSourceConfiguration config);
    }
}
