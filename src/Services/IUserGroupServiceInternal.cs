using System.Collections.Generic;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
    /// <summary>
    /// Interface IUserGroupServiceInternal
    /// </summary>
    internal partial interface IUserGroupServiceInternal
    {
        /// <summary>
        /// Gets the assigned user groups of data source asynchronous.
        /// </summary>
        /// <param name="dataSourceId">The data source identifier.</param>
        /// <returns>Task.</returns>
        Task<IEnumerable<SelectableItem<UserGroup>>> GetAssignedUserGroupsOfDataSourceAsync(string dataSourceId);

        /// <summary>
        /// Gets the assigned user groups of template asynchronous.
        /// </summary>
        /// <param name="templateId">The template identifier.</param>
        /// <returns>Task.</returns>
        Task<IEnumerable<SelectableItem<UserGroup>>> GetAssignedUserGroupsOfTemplateAsync(string templateId);

        /// <summary>
        /// Sets the assigned user groups of template asynchronous.
        /// </summary>
        /// <param name="templateId">The template identifier.</param>
        /// <param name="groups">The groups.</param>
        /// <returns>Task.</returns>
        Task SetAssignedUserGroupsOfTemplateAsync(string templateId, IEnumerable<UserGroup> groups);

        /// <summary>
        /// Sets the assigned user groups of data source asynchronous.
        /// </summary>
        /// <param name="dataSourceId">The data source identifier.</param>
        /// <param name="groups">The groups.</param>
        /// <returns>Task.</returns>
        Task SetAssignedUserGroupsOfDataSourceAsync(string dataSourceId, IEnumerable<UserGroup> groups);
    }
}
