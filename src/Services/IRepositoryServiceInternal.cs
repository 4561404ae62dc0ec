using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
    /// <summary>
    /// The IRepositoryServiceInternal interface.
    /// </summary>
    internal partial interface IRepositoryServiceInternal : IRepositoryService
    {
        /// <summary>
        /// Gets all items asynchronous.
        /// </summary>
        /// <param name="repositorySession">The repository session.</param>
        /// <returns></returns>
        Task<IEnumerable<TemplateRepositoryItem>> GetAllItemsAsync(RepositorySession repositorySession);

        /// <summary>
        /// Gets the item content stream asynchronous.
        /// </summary>
        /// <param name="repositorySessionId">The repository session identifier.</param>
        /// <param name="itemId">The item identifier.</param>
        /// <returns>Task&lt;Stream&gt;.</returns>
        Task<Stream> GetItemContentStreamAsync(string repositorySessionId, string itemId);

        /// <summary>
        /// Creates or updates the item asynchronous.
        /// </summary>
        /// <param name="repositorySessionId">The repository session identifier.</param>
        /// <param name="item">The item.</param>
        /// <param name="content">The content.</param>
        /// <returns>Task.</returns>
        Task CreateOrUpdateItemAsync(string repositorySessionId, TemplateRepositoryItem item, byte[] content);

        /// <summary>
        /// Deletes the item asynchronous.
        /// </summary>
        /// <param name="repositorySessionId">The repository session identifier.</param>
        /// <param name="itemId">The item identifier.</param>
        /// <returns>Task.</returns>
        Task DeleteItemAsync(string repositorySessionId, string itemId);

        /// <summary>
        /// Commits the changes asynchronous.
        /// </summary>
        /// <param name="repositorySessionId">The repository session identifier.</param>
        /// <returns>Task.</returns>
        Task CommitChangesAsync(string repositorySessionId);


        /// <summary>
        /// Closes the repository session.
        /// </summary>
        /// <param name="repositorySessionId">The repository session identifier.</param>
        /// <returns></returns>
        Task CloseRepositorySession(string repositorySessionId);


        /// <summary>
        /// Renews the session lifetime asynchronous.
        /// </summary>
        /// <param name="repositorySessionId">The repository session identifier.</param>
        /// <returns>Task.</returns>
        Task RenewSessionLifetimeAsync(string repositorySessionId);
    }
}
