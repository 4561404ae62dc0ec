/*
 * Reads and writes the user group assignments of report templates and data sources. The two
 * getters fetch every group with an IsSelected flag and wrap each one as a SelectableItem. The two
 * setters PUT the ids of the given groups as a JSON array. The template and data source versions
 * differ only in the URL path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
	#region Internal (i.e. hidden) Members
#pragma warning disable CS1591

	internal partial interface IUserGroupServiceInternal
	{
	}

	internal class UserGroupService : IUserGroupServiceInternal
	{
		internal UserGroupService(IReportServerClientInternal client)
		{
			_client = client;
		}

		private readonly IReportServerClientInternal _client;

		public async Task<IEnumerable<SelectableItem<UserGroup>>> GetAssignedUserGroupsOfTemplateAsync(string templateId)
		{
			var response = await _client.CreateRequest(HttpMethod.Get, "api/v1/templates/" + Uri.EscapeDataString(templateId) + "/groups").RequireJsonResponse().SendAsync();
			await ApiErrorHelper.ThrowForHttpErrorAsync(response);

			var groups = await response.DeserializeTo<List<UserGroupEntry>>();

			// Deferred like the other LINQ results, so each enumeration creates new UserGroup and
			// SelectableItem objects from the deserialized entries.
			return groups.Select(groupDto => new SelectableItem<UserGroup>(new UserGroup(groupDto), groupDto.IsSelected));
		}

		public async Task SetAssignedUserGroupsOfTemplateAsync(string templateId, IEnumerable<UserGroup> groups)
		{
			// The ids are collected into a list before serializing, so an empty group sequence
			// sends an empty array, [].
			var response = await _client.CreateRequest(HttpMethod.Put, "api/v1/templates/" + Uri.EscapeDataString(templateId) + "/groups").SetJsonContent(groups.Select(g => g.Id).ToList()).SendAsync();
			await ApiErrorHelper.ThrowForHttpErrorAsync(response);
		}

		public async Task<IEnumerable<SelectableItem<UserGroup>>> GetAssignedUserGroupsOfDataSourceAsync(string dataSourceId)
		{
			var response = await _client.CreateRequest(HttpMethod.Get, "api/v1/datasources/" + Uri.EscapeDataString(dataSourceId) + "/groups").RequireJsonResponse().SendAsync();
			await ApiErrorHelper.ThrowForHttpErrorAsync(response);

			var groups = await response.DeserializeTo<List<UserGroupEntry>>();

			return groups.Select(groupDto => new SelectableItem<UserGroup>(new UserGroup(groupDto), groupDto.IsSelected));
		}

		public async Task SetAssignedUserGroupsOfDataSourceAsync(string dataSourceId, IEnumerable<UserGroup> groups)
		{
			var response = await _client.CreateRequest(HttpMethod.Put, "api/v1/datasources/" + Uri.EscapeDataString(dataSourceId) + "/groups").SetJsonContent(groups.Select(g => g.Id).ToList()).SendAsync();
			await ApiErrorHelper.ThrowForHttpErrorAsync(response);
		}

		public class UserGroupEntry
		{
			public string GroupId { get; set; }
			public string Name { get; set; }
			/// <summary>
			/// Tells whether the group is currently assigned, and becomes the selected state of the
			/// SelectableItem.
			/// </summary>
			public bool IsSelected { get; set; }
		}
	}
	#endregion
}
