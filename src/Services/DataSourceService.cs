/*
 * Talks to the server's data source endpoints. Each method builds a request through the shared
 * client, checks the HTTP result with ApiErrorHelper, and maps JSON entries to or from DataSource
 * objects through DataSourceEntry. Create and update send an entry built from the object, then
 * refill that same object from the entry the server returns, which is how a new data source gets
 * its Id and IsCreatedOnServer flag. All the list methods go through one query helper, and a
 * configuration is serialized separately before it is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
	#region API
	/// <summary>
	/// Provides access to the API functions regarding data sources management
	/// </summary>
	/// <remarks>All functions require a valid session. See the functions on the Objects of <see cref="IReportServerClient.Sessions"/> for account management.</remarks>
	public partial interface IDataSourceService
	{
		/// <summary>
		/// Returns a list of all data sources
		/// </summary>
		Task<IEnumerable<DataSource>> GetAllDataSourcesAsync();

		/// <summary>
		/// Injects management
		/// </summary>
		void AddCustomOperations(ICustomOperationService customOperationsService);
	}
	#endregion

	#region Internal (i.e. hidden) Members
#pragma warning disable CS1591

	internal partial interface IDataSourceServiceInternal : IDataSourceService
	{
		Task<bool> DataSourceExistsAsync(string dataSourceId);
	}

	internal class DataSourceService : IDataSourceServiceInternal
	{
		internal DataSourceService(IReportServerClientInternal client)
		{
			_client = client;
		}

		private readonly IReportServerClientInternal _client;

		ICustomOperationService _customOperations;

		public void AddCustomOperations(ICustomOperationService customOperationsService)
		{
			_customOperations = customOperationsService;
		}

		public DataSource NewDataSource(DataSourceTypes dataSourceType)
		{
			return new DataSource(_client, dataSourceType);
		}

		public async Task<DataSource> GetByIdAsync(string dataSourceId)
		{
			// The id is escaped because it becomes a path segment. The returned entry's
			// DataSourceType sets the type of the new object before its properties are filled.
			var response = await _client.CreateRequest(HttpMethod.Get, $"api/v1/datasource/{Uri.EscapeDataString(dataSourceId)}").RequireJsonResponse().SendAsync();
			await ApiErrorHelper.ThrowForHttpErrorAsync(response);

			var entry = await response.DeserializeTo<DataSourceEntry>();
			return new DataSource(_client, entry.DataSourceType).InitPropertiesWithDTO(entry);
		}

		public Task<IEnumerable<DataSource>> GetAllAsync(string parentFolder = null)
		{
			// A null or empty folder sends no query, which gives the same request as
			// GetAllDataSourcesAsync. Otherwise a folder such as "a/b" is sent as folder=a%2Fb.
			return GetDataSourcesAsync(string.IsNullOrEmpty(parentFolder) ? null : "folder=" + Uri.EscapeDataString(parentFolder));
		}

		public Task<IEnumerable<DataSource>> SearchAsync(string[] keywords)
		{
			// Keywords are joined by spaces before escaping, so ["sales", "north"] becomes
			// query=sales%20north.
			return GetDataSourcesAsync("query=" + Uri.EscapeDataString(string.Join(" ", keywords)));
		}

		public Task<IEnumerable<DataSource>> GetAllDataSourcesAsync()
		{
			return GetDataSourcesAsync(null);
		}

		private async Task<IEnumerable<DataSource>> GetDataSourcesAsync(string query)
		{
			var response = await _client.CreateRequest(HttpMethod.Get, $"api/v1/datasources", query).RequireJsonResponse().SendAsync();
			await ApiErrorHelper.ThrowForHttpErrorAsync(response);

			var entries = await response.DeserializeTo<List<DataSourceEntry>>();

			// Select is deferred, so each enumeration of the result builds new DataSource objects
			// from the list. Changes made to objects from one enumeration are not seen in the
			// next.
			return entries.Select(i => new DataSource(_client, i.DataSourceType).InitPropertiesWithDTO(i));
		}

		public async Task CreateDataSourceAsync(DataSource dataSource)
		{
			// Sent as a PUT with no id in the path. The entry carries a null Id because the object
			// has not been created on the server yet.
			var response = await _client.CreateRequest(HttpMethod.Put, $"api/v1/datasource")
				.SetJsonContent(new DataSourceEntry(dataSource)).RequireJsonResponse().SendAsync();
			await ApiErrorHelper.ThrowForHttpErrorAsync(response);

			var entry = await response.DeserializeTo<DataSourceEntry>();

			// Refilling the passed object from the server's reply sets its Id and marks it
			// IsCreatedOnServer. UpdateDataSourceAsync and the user group calls on DataSource
			// depend on both.
			dataSource.InitPropertiesWithDTO(entry);
		}

		public async Task UpdateDataSourceAsync(DataSource dataSource)
		{
			var response = await _client.CreateRequest(HttpMethod.Post, $"api/v1/datasource/{Uri.EscapeDataString(dataSource.Id)}")
				.SetJsonContent(new DataSourceEntry(dataSource)).RequireJsonResponse().SendAsync();
			await ApiErrorHelper.ThrowForHttpErrorAsync(response);

			var entry = await response.DeserializeTo<DataSourceEntry>();

			dataSource.InitPropertiesWithDTO(entry);
		}

		public async Task<bool> DataSourceExistsAsync(string dataSourceId)
		{
			// Uses HEAD and reads only the status code: 200 gives true and 404 gives false. Any
			// other status throws DataSourceUnavailableException instead of going through
			// ApiErrorHelper.
			var response = await _client.CreateRequest(HttpMethod.Head, $"api/v1/datasource/{Uri.EscapeDataString(dataSourceId)}").SendAsync();

			if (response.StatusCode == System.Net.HttpStatusCode.OK)
				return true;
			else if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
				return false;
			else
				throw new DataSourceUnavailableException();
		}

		public async Task DeleteAsync(string dataSourceId, bool ignoreRemainingReferences)
		{
			// The flag is written by string interpolation, so the query reads
			// ignoreRemainingReferences=True or ignoreRemainingReferences=False.
			var response = await _client.CreateRequest(HttpMethod.Delete, $"api/v1/datasource/{Uri.EscapeDataString(dataSourceId)}?ignoreRemainingReferences={ignoreRemainingReferences}")
				.SendAsync();
			await ApiErrorHelper.ThrowForHttpErrorAsync(response);
		}

		public async Task SetConfigurationAsync(DataSource dataSource, DataSourceConfiguration configuration)
		{
			// Null properties are left out of the JSON. A new converter is built on each call from
			// both the data source and the configuration.
			var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Converters = new[] { new DataSourceConfigurationConverter(dataSource, configuration) } };
			string json = JsonConvert.SerializeObject(configuration, settings);

			var response = await _client.CreateRequest(HttpMethod.Put, $"api/v1/datasource/{Uri.EscapeDataString(dataSource.Id)}/config")
				.SetJsonContent(json).RequireJsonResponse().SendAsync();
			await ApiErrorHelper.ThrowForHttpErrorAsync(response);
		}

		public class DataSourceEntry
		{
			public DataSourceEntry() { }

			public DataSourceEntry(DataSource ds)
			{
				// Id is sent only for objects already created on the server. Otherwise it is null,
				// so the initial Id set by the DataSource constructor never reaches the server.
				Id = ds.IsCreatedOnServer ? ds.Id : null;
				Name = ds.Name;
				Description = ds.Description;
				OwnerOnlyEditable = ds.OwnerOnlyEditable;
				DataSourceType = ds.DataSourceType;
				ParentFolderId = ds.ParentFolderId;
				ConnectionId = ds.ConnectionId;
			}

			public string Id { get; set; }
			public string Name { get; set; }
			public string Description { get; set; }
			public bool OwnerOnlyEditable { get; set; }
			public DataSourceTypes DataSourceType { get; set; }
			public string CreatedBy { get; set; }
			public string ModifiedBy { get; set; }
			/// <summary>
			/// Timestamps travel as text. DataSource parses them with the invariant "s" pattern,
			/// yyyy-MM-ddTHH:mm:ss.
			/// </summary>
			public string CreatedOnUTC { get; set; }
			public string ModifiedOnUTC { get; set; }
			public string ParentFolderId { get; set; }
			public string ConnectionId { get; set; }
			/// <summary>
			/// Only set in a template's list of data sources: whether the template selects it.
			/// </summary>
			public bool IsSelected { get; set; }
		}
	}
	#endregion
}
