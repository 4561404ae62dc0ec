using System.Collections.Generic;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
    /// <summary>
    /// The IDataSourceService interface.
    /// </summary>
    public partial interface IDataSourceService
    {
        /// <summary>
        /// Creates a Datasource
        /// </summary>
        /// <returns>Datasource.</returns>
        DataSource NewDataSource(DataSourceTypes dataSourceType);

        /// <summary>
        /// Gets the by identifier asynchronous.
        /// </summary>
        /// <param name="dataSourceId">The datasource identifier.</param>
        /// <returns></returns>
        Task<DataSource> GetByIdAsync(string dataSourceId);

        /// <summary>
        /// Gets all asynchronous.
        /// </summary>
        /// <param name="parentFolder">Search only a special folder where parentFolder contains value otherwise search all datasources</param>
        /// <returns>list of SimpleDatasource objects.</returns>
        Task<IEnumerable<DataSource>> GetAllAsync(string parentFolder = null);

        /// <summary>
        /// Searches the asynchronous.
        /// </summary>
        /// <param name="keywords">The keywords.</param>
        /// <returns>list of SimpleDatasource objects.</returns>
        Task<IEnumerable<DataSource>> SearchAsync(string[] keywords);

        /// <summary>
        /// Deletes a datasource
        /// </summary>
        /// <param name="dataSourceId">Id of the datasource</param>
        /// <param name="ignoreRemainingReferences">If set to true remaining references of is ignored</param>
        /// <returns></returns>
        Task DeleteAsync(string dataSourceId, bool ignoreRemainingReferences);
    }
}
