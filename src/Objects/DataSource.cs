using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Services;

namespace evrilix.ReportServer.ClientApi.Objects
{
	/// <summary>
	/// Represents a data source
	/// </summary>
	public class DataSource
	{
		private readonly IReportServerClientInternal _client;

		/// <summary>
		/// Data source id
		/// </summary>
		/// <remarks>Is null if not created on server yet</remarks>
		public string Id { get; private set; }
		/// <summary>
		/// Data source name
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// Description for user
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// UserAccount.Name of the user who created this data source
		/// </summary>
		public string CreatedBy { get; private set; }
		/// <summary>
		/// Creation date/time (UTC)
		/// </summary>
		public DateTime CreatedOnUtc { get; private set; }
		/// <summary>
		/// UserAccount.Name of the user who modified this data source lastly
		/// </summary>
		public string ModifiedBy { get; internal set; }
		/// <summary>
		/// Last modified date/time (UTC)
		/// </summary>
		public DateTime ModifiedOnUtc { get; internal set; }

		/// <summary>
		/// Data source type
		/// </summary>
		public DataSourceTypes DataSourceType { get; internal set; }

		/// <summary>
		/// Whether this object has already been created on the server (i.e. has a database id)
		/// </summary>
		public bool IsCreatedOnServer { get; internal set; }

		/// <summary>
		/// Flag indicating whether only a user who created the data source or a member of the administrators group can modify this data source
		/// </summary>
		public bool OwnerOnlyEditable { get; set; }

		/// <summary>
		/// Id of Folder, this data source is referenced by
		/// </summary>
		public string ParentFolderId { get; set; }

		/// <summary>
		/// Id of ConnectionString, this data source uses
		/// </summary>
		public string ConnectionId { get; set; }

		/// <summary>
		/// Starts with the null GUID as id and unsaved; only InitPropertiesWithDTO marks it as
		/// created.
		/// </summary>
		internal DataSource(IReportServerClientInternal client, DataSourceTypes type)
		{
			_client = client;
			Id = Globals.NULL_GUID;
			DataSourceType = type;
		}

		/// <summary>
		/// Overwrites all server-side fields and marks the object as created; returns this so it
		/// can be chained after the constructor.
		/// </summary>
		internal DataSource InitPropertiesWithDTO(DataSourceService.DataSourceEntry dto)
		{
			Id = dto.Id;
			Name = dto.Name;
			Description = dto.Description;
			CreatedBy = dto.CreatedBy;
			// ParseExact throws if the server sends a timestamp not in "s" format or null.
			CreatedOnUtc = DateTime.ParseExact(dto.CreatedOnUTC, "s", CultureInfo.InvariantCulture);
			ModifiedBy = dto.ModifiedBy;
			ModifiedOnUtc = DateTime.ParseExact(dto.ModifiedOnUTC, "s", CultureInfo.InvariantCulture);
			OwnerOnlyEditable = dto.OwnerOnlyEditable;
			ParentFolderId = dto.ParentFolderId;

			IsCreatedOnServer = true;

			ConnectionId = dto.ConnectionId;

			return this;
		}

		/// <summary>
		/// Starts creating a new object on the server
		/// </summary>
		public async Task CreateOrUpdateAsync()
		{
			// The IsCreatedOnServer flag alone picks create or update, not the id.
			if (!IsCreatedOnServer)
				await _client.DataSources.CreateDataSourceAsync(this);
			else
				await _client.DataSources.UpdateDataSourceAsync(this);
		}

		/// <summary>
		/// Returns all user groups the current acting account can assign to the data source
		/// </summary>
		/// <remarks>The data source object needs to be created on the server first</remarks>
		/// <exception cref="InvalidOperationException">Thrown when the data source has not yet been created on the server</exception>
		public async Task<IEnumerable<SelectableItem<UserGroup>>> GetSelectedAndAvailableUserGroupsAsync()
		{
			if (!IsCreatedOnServer)
				throw new InvalidOperationException("The data source needs to be created on the server first. Please call CreateOrUpdateAsync first.");

			return await _client.UserGroups.GetAssignedUserGroupsOfDataSourceAsync(Id);
		}

		/// <summary>
		/// Sets the user groups this data source is assigned to
		/// </summary>
		/// <remarks>The data source object needs to be created on the server first</remarks>
		/// <exception cref="InvalidOperationException">Thrown when the data source has not yet been created on the server</exception>
		public async Task SetSelectedUserGroupsAsync(IEnumerable<UserGroup> groups)
		{
			if (!IsCreatedOnServer)
				throw new InvalidOperationException("The data source needs to be created on the server first. Please call CreateOrUpdateAsync first.");

			await _client.UserGroups.SetAssignedUserGroupsOfDataSourceAsync(Id, groups);
		}

		/// <summary>
		/// Deletes the data source
		/// </summary>
		/// <param name="ignoreRemainingReferences">Controls whether to delete the data source even if there are other objects referencing it (i.e. report templates, reports or report elements); use with caution!
		/// For example, report templates can never exist without their referenced data sources. If they will be orphaned by deleting the data source, the deletion of the data source will fail.</param>
		public async Task DeleteAsync(bool ignoreRemainingReferences)
		{
			// Called without the created check used elsewhere, so an unsaved source sends its
			// placeholder id.
			await _client.DataSources.DeleteAsync(Id, ignoreRemainingReferences);
		}

		/// <summary>
		/// Opens the configuration object for this data source
		/// </summary>
		/// <remarks>The data source object needs to be created on the server first</remarks>
		/// <exception cref="InvalidOperationException">Thrown when the data source has not yet been created on the server or if it has no configuration</exception>
		public Task<DataSourceConfiguration> OpenConfiguration()
		{
			if (!IsCreatedOnServer)
				throw new InvalidOperationException("The data source needs to be created on the server first. Please call CreateOrUpdateAsync first.");

			// Returns a fresh, empty configuration object each time; nothing is read from the
			// server.
			return Task.FromResult(DataSourceConfiguration.GetConfigurationObjectForDataSourceType(this));
		}


		/// <summary>
		/// Reached through DataSourceConfiguration.CreateOrUpdateAsync.
		/// </summary>
		internal async Task SetConfigurationAsync(DataSourceConfiguration config)
		{
			if (!IsCreatedOnServer)
				throw new InvalidOperationException("The data source needs to be created on the server first. Please call CreateOrUpdateAsync first.");

			await _client.DataSources.SetConfigurationAsync(this, config);
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
