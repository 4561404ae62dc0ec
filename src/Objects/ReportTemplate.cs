/*
 * Client-side models for report templates and their repository editing sessions. ReportTemplate is
 * filled from a ReportTemplateEntry and chooses between create and update by IsCreatedOnServer. It
 * forwards user-group, data-source and repository calls to the client's services only once it
 * exists on the server. OpenRepositorySessionAsync returns a RepositorySession, which sends item
 * operations under its session id and renews that session in the background every minute until
 * CloseRepositorySession or Dispose is called.
 */
using static evrilix.ReportServer.ClientApi.Services.ReportTemplateService;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace evrilix.ReportServer.ClientApi.Objects
{
    public class ReportTemplate
    {
        private readonly IReportServerClientInternal _client = null;

        public string Id { get; internal set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ExportLink { get; private set; }
        public bool HasParameters { get; private set; }

        public string CreatedBy { get; internal set; }
        public DateTime CreatedOnUtc { get; private set; }

        public string ModifiedBy { get; internal set; }
        public DateTime ModifiedOnUtc { get; internal set; }

        public ReportProjectType ProjectType { get; internal set; }

        public string DefaultExportProfileId { get; set; }
        public string DataMember { get; set; }
        public TimeSpan MaxCacheTime { get; set; }
        public string ParentFolderId { get; set; }
        public bool IsCreatedOnServer { get; internal set; }

        public string AdhocType { get; set; }
        public string Language { get; set; }

        /// <summary>
        /// A new template has Id Globals.NULL_GUID and IsCreatedOnServer false; within this class
        /// only InitPropertiesWithDTO sets the flag.
        /// </summary>
        internal ReportTemplate(IReportServerClientInternal client)
        {
            _client = client;
            Id = Globals.NULL_GUID;
        }

        internal ReportTemplate InitPropertiesWithDTO(ReportTemplateEntry templateDto)
        {
            this.Id = templateDto.Id;
            this.Name = templateDto.Name;
            // A null description from the server is stored as an empty string, so Description is
            // not null right after loading.
            this.Description = templateDto.Description ?? string.Empty;
            this.ExportLink = templateDto.ExportLink;
            this.HasParameters = templateDto.HasParameters;
            this.DefaultExportProfileId = templateDto.DefaultExportProfileId;

            this.CreatedBy = templateDto.CreatedBy;
            // ParseExact with "s" needs text such as yyyy-MM-ddTHH:mm:ss and throws
            // FormatException otherwise; the same applies to ModifiedOnUtc.
            this.CreatedOnUtc = DateTime.ParseExact(templateDto.CreatedOnUtc, "s", CultureInfo.InvariantCulture);

            this.ModifiedBy = templateDto.ModifiedBy;
            this.ModifiedOnUtc = DateTime.ParseExact(templateDto.ModifiedOnUtc, "s", CultureInfo.InvariantCulture);

            this.ProjectType = templateDto.ProjectType;
            this.DataMember = templateDto.DataMember;
            this.MaxCacheTime = templateDto.MaxCacheTime;
            this.ParentFolderId = templateDto.ParentFolderId;
            this.IsCreatedOnServer = true;

            this.AdhocType = templateDto.AdhocType;
            this.Language = templateDto.Language;
            return this;
        }

        #region Async wrapper methods

        /// <summary>
        /// Calls CreateTemplateAsync while the template is not marked as created and
        /// UpdateTemplateAsync afterwards; this method does not set IsCreatedOnServer itself.
        /// </summary>
        public async Task CreateOrUpdateAsync()
        {
            if (IsCreatedOnServer == false)
            {
                await _client.ReportTemplates.CreateTemplateAsync(this);
            }
            else
            {
                await _client.ReportTemplates.UpdateTemplateAsync(this);
            }
        }

        public async Task<IEnumerable<SelectableItem<UserGroup>>> GetSelectedAndAvailableUserGroupsAsync()
        {
            // User-group and data-source assignments are looked up by the server Id, so these
            // calls are refused while the template exists only locally.
            if (IsCreatedOnServer == false)
            {
                throw new InvalidOperationException("The report template needs to be created on the server first. Please call CreateOrUpdateAsync first.");
            }
            return await _client.UserGroups.GetAssignedUserGroupsOfTemplateAsync(this.Id);
        }

        public async Task SetSelectedUserGroupsAsync(IEnumerable<UserGroup> groups)
        {
            if (IsCreatedOnServer == false)
            {
                throw new InvalidOperationException("The report template needs to be created on the server first. Please call CreateOrUpdateAsync first.");
            }
            await _client.UserGroups.SetAssignedUserGroupsOfTemplateAsync(Id, groups);
        }
        public async Task<IEnumerable<SelectableItem<DataSource>>> GetSelectedAndAvailableDataSourcesAsync()
        {
            if (IsCreatedOnServer == false)
            {
                throw new InvalidOperationException("The report template needs to be created on the server first. Please call CreateOrUpdateAsync first.");
            }
            return await _client.ReportTemplates.GetDataSourcesAsync(this.Id);
        }

        public async Task SetSelectedDataSourcesAsync(IEnumerable<DataSource> dataSources)
        {
            if (IsCreatedOnServer == false)
            {
                throw new InvalidOperationException("The report template needs to be created on the server first. Please call CreateOrUpdateAsync first.");
            }
            await _client.ReportTemplates.SetDataSourcesAsync(Id, dataSources);
        }

        public async Task DeleteAsync()
        {
            await _client.ReportTemplates.DeleteTemplateAsync(Id);
        }

        public async Task<RepositorySession> OpenRepositorySessionAsync()
        {
            if (IsCreatedOnServer == false)
            {
                throw new InvalidOperationException("The report template needs to be created on the server first. Please call CreateOrUpdateAsync first.");
            }
            return await _client.Repository.OpenRepositorySessionAsync(this);
        }

        #endregion

        /// <summary>
        /// Returns Name, which can be null for a template that was never named.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Server-side editing session for a template's repository. A timer renews its lifetime every
    /// minute until the session is closed or disposed. Once it is closed or disposed, every operation except
    /// closing throws ObjectDisposedException.
    /// </summary>
    public class RepositorySession : IDisposable
    {
        private const string ROOTPROJECT_REPOSITORY_INTERNALID = "repository://{00000000-0000-0000-0000-000000000000}";
        private readonly IReportServerClientInternal _client = null;
        private readonly string _repositorySessionId = null;

        private readonly Timer _keepAliveTimer;

        /// <summary>
        /// Always returns the same fixed internal id of the root project item, whatever template
        /// the session belongs to.
        /// </summary>
        public string RootProjectItemId { get { return ROOTPROJECT_REPOSITORY_INTERNALID; } }

        internal string SessionId { get { return _repositorySessionId; } }

        internal RepositorySession(IReportServerClientInternal client, string repositorySessionId)
        {
            _client = client;
            _repositorySessionId = repositorySessionId;

            // The timer state is a weak reference and the callback is static, so the timer does
            // not keep the session reachable by itself. The first renewal runs one minute after
            // construction and then every minute after that.
            _keepAliveTimer = new Timer(RenewSessionLifetime, new System.WeakReference<RepositorySession>(this, trackResurrection: false), TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
        }

        /// <summary>
        /// If the session has already been collected, TryGetTarget fails and the tick does nothing.
        /// Otherwise the renewal is started without waiting for it, so the timer thread is not held
        /// up by the server call.
        /// </summary>
        private static void RenewSessionLifetime(object objSession)
        {
            if ((objSession as WeakReference<RepositorySession>).TryGetTarget(out RepositorySession session))
            {
                session.RenewSessionLifetimeAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only builds a local item bound to this session; nothing reaches the server until the
        /// item is saved.
        /// </summary>
        public TemplateRepositoryItem NewItem(string itemId, string type)
        {
            if (disposedValue)
            {
                throw new ObjectDisposedException("RepositorySession");
            }

            return new TemplateRepositoryItem(this, itemId, type);
        }

        /// <summary>
        /// Unlike the item operations, this passes the whole session to the repository service
        /// rather than only its id.
        /// </summary>
        public async Task<IEnumerable<TemplateRepositoryItem>> GetAllItemsAsync()
        {
            if (disposedValue)
            {
                throw new ObjectDisposedException("RepositorySession");
            }

            return await _client.Repository.GetAllItemsAsync(this);
        }

        /// <summary>
        /// content is null when only the properties are saved, as
        /// TemplateRepositoryItem.SavePropertiesAsync does.
        /// </summary>
        internal async Task CreateOrUpdateItemAsync(TemplateRepositoryItem item, byte[] content)
        {
            if (disposedValue)
            {
                throw new ObjectDisposedException("RepositorySession");
            }

            await _client.Repository.CreateOrUpdateItemAsync(_repositorySessionId, item, content);
        }

        internal async Task<Stream> GetContentStreamAsync(TemplateRepositoryItem item)
        {
            if (disposedValue)
            {
                throw new ObjectDisposedException("RepositorySession");
            }

            return await _client.Repository.GetItemContentStreamAsync(_repositorySessionId, item.ItemId);
        }

        public async Task DeleteItemAsync(TemplateRepositoryItem item)
        {
            if (disposedValue)
            {
                throw new ObjectDisposedException("RepositorySession");
            }

            await _client.Repository.DeleteItemAsync(_repositorySessionId, item.ItemId);
        }

        /// <summary>
        /// The flag is set and the timer stopped before the server call, so a second call or a
        /// later Dispose returns at once and does not close again.
        /// </summary>
        public async Task CloseRepositorySession()
        {
            if (disposedValue)
            {
                return;
            }
            disposedValue = true;
            _keepAliveTimer.Dispose();
            await _client.Repository.CloseRepositorySession(_repositorySessionId);
        }

        /// <summary>
        /// Does not mark the session closed locally, so it can still be used after a commit.
        /// </summary>
        public async Task CommitChangesAsync()
        {
            if (disposedValue)
            {
                throw new ObjectDisposedException("RepositorySession");
            }

            await _client.Repository.CommitChangesAsync(_repositorySessionId);
        }

        /// <summary>
        /// Called only from the timer tick; once the session is closed, it throws instead of
        /// contacting the server.
        /// </summary>
        private async Task RenewSessionLifetimeAsync()
        {
            if (disposedValue)
            {
                throw new ObjectDisposedException("RepositorySession");
            }

            await _client.Repository.RenewSessionLifetimeAsync(_repositorySessionId);
        }

        #region IDisposable Support
        private bool disposedValue = false;


        /// <summary>
        /// On explicit disposal the timer is stopped and the server close is queued on the thread
        /// pool without waiting, since Dispose cannot await. With disposing false, only the flag is
        /// set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _keepAliveTimer.Dispose();
                    System.Threading.Tasks.Task.Run(() => _client.Repository.CloseRepositorySession(_repositorySessionId));
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
