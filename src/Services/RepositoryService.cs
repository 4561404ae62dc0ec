/*
 * Manages repository sessions for a report template. OpenRepositorySessionAsync gets a session id
 * from the server, and every other call in this class takes that id to list, read, write or delete
 * items, or to commit, renew or close the session. Each call after opening turns a
 * SessionExpiredException into a RepositorySessionExpiredException, except closing, which ignores
 * it. Item data crosses the wire as RepositoryItemEntry, which holds the modification time as text
 * and the content as bytes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;
using Newtonsoft.Json;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
	#region API
	/// <summary>
	/// Provides access to the API functions regarding repository session and item handling
	/// </summary>
	public interface IRepositoryService
	{
		/// <summary>
		/// Opens a repository session for a specific template
		/// </summary>
		/// <exception cref="ReportServerNotFoundException"/>
		Task<RepositorySession> OpenRepositorySessionAsync(ReportTemplate reportTemplate);
	}
	#endregion

	#region Internal (i.e. hidden) Members
#pragma warning disable CS1591

	internal partial interface IRepositoryServiceInternal
	{
	}
	
	internal class RepositoryService : IRepositoryService, IRepositoryServiceInternal
	{
		private readonly IReportServerClientInternal _client;

		internal RepositoryService(IReportServerClientInternal client)
		{
			_client = client;
		}

		public async Task<RepositorySession> OpenRepositorySessionAsync(ReportTemplate reportTemplate)
		{
			var response = await _client.CreateRequest(HttpMethod.Post, $"api/v1/template/{Uri.EscapeDataString(reportTemplate.Id)}/OpenRepository").SendAsync();
			await ApiErrorHelper.ThrowForHttpErrorAsync(response);

			// The reply body is the session id as plain text, not JSON, and it is passed unchanged
			// into the new RepositorySession.
			string repoSessionId = await response.Content.ReadAsStringAsync();

			return new RepositorySession(_client, repoSessionId);
		}

		public async Task<IEnumerable<TemplateRepositoryItem>> GetAllItemsAsync(RepositorySession repositorySession)
		{
			try
			{
				var response = await _client.CreateRequest(HttpMethod.Get, $"api/v1/repository/{Uri.EscapeDataString(repositorySession.SessionId)}").RequireJsonResponse().SendAsync();
				await ApiErrorHelper.ThrowForHttpErrorAsync(response);

				var items = await response.DeserializeTo<List<RepositoryItemEntry>>();

				// Items are created lazily when the result is enumerated, and each holds the
				// session it came from. Enumeration happens after the try block has returned, so
				// the conversion of expired-session errors covers only the request and the
				// deserialization.
				return items.Select(dto => new TemplateRepositoryItem(repositorySession, dto));
			}
			catch (SessionExpiredException ex)
			{
				throw new RepositorySessionExpiredException(ex);
			}
		}

		public async Task<Stream> GetItemContentStreamAsync(string repositorySessionId, string itemId)
		{
			try
			{
				var response = await _client.CreateRequest(HttpMethod.Get, $"api/v1/repository/{Uri.EscapeDataString(repositorySessionId)}/item?itemId={Uri.EscapeDataString(itemId)}").SendAsync();
				await ApiErrorHelper.ThrowForHttpErrorAsync(response);

				// The reply's content stream is handed to the caller, who reads the item bytes
				// from it.
				return await response.Content.ReadAsStreamAsync();

			}
			catch (SessionExpiredException ex)
			{
				throw new RepositorySessionExpiredException(ex);
			}
		}

		public async Task CreateOrUpdateItemAsync(string repositorySessionId, TemplateRepositoryItem item, byte[] content)
		{
			try
			{
				// The item id goes into the query and the entry with its content into the JSON
				// body, where Json.NET writes the byte array as a Base64 string.
				var response = await _client.CreateRequest(HttpMethod.Put, $"api/v1/repository/{Uri.EscapeDataString(repositorySessionId)}/item?itemId={Uri.EscapeDataString(item.ItemId)}")
					.SetJsonContent(new RepositoryItemEntry(item, content))
					.RequireJsonResponse()
					.SendAsync();
				await ApiErrorHelper.ThrowForHttpErrorAsync(response);
			}
			catch (SessionExpiredException ex)
			{
				throw new RepositorySessionExpiredException(ex);
			}
		}

		public async Task CommitChangesAsync(string repositorySessionId)
		{
			try
			{
				var response = await _client.CreateRequest(HttpMethod.Post, $"api/v1/repository/{Uri.EscapeDataString(repositorySessionId)}/commit").SendAsync();

				await ApiErrorHelper.ThrowForHttpErrorAsync(response);
			}
			catch (SessionExpiredException ex)
			{
				throw new RepositorySessionExpiredException(ex);
			}
		}

		public async Task DeleteItemAsync(string repositorySessionId, string itemId)
		{
			try
			{
				var response = await _client.CreateRequest(HttpMethod.Delete, $"api/v1/repository/{Uri.EscapeDataString(repositorySessionId)}/item?itemId={Uri.EscapeDataString(itemId)}").SendAsync();

				await ApiErrorHelper.ThrowForHttpErrorAsync(response);
			}
			catch (SessionExpiredException ex)
			{
				throw new RepositorySessionExpiredException(ex);
			}
		}

		public async Task CloseRepositorySession(string repositorySessionId)
		{
			try
			{
				var response = await _client.CreateRequest(HttpMethod.Post, $"api/v1/repository/{Uri.EscapeDataString(repositorySessionId)}/close").SendAsync();

				await ApiErrorHelper.ThrowForHttpErrorAsync(response);
			}
			catch (SessionExpiredException)
			{
				// ignore because it is gone now anyway
			}
		}

		public async Task RenewSessionLifetimeAsync(string repositorySessionId)
		{
			try
			{
				// An expired session surfaces here as RepositorySessionExpiredException, the same
				// as in the item calls.
				var response = await _client.CreateRequest(HttpMethod.Post, $"api/v1/repository/{Uri.EscapeDataString(repositorySessionId)}/keepalive").SendAsync();

				await ApiErrorHelper.ThrowForHttpErrorAsync(response);
			}
			catch (SessionExpiredException ex)
			{
				throw new RepositorySessionExpiredException(ex);
			}
		}

		public class RepositoryItemEntry
		{
			public string ItemId { get; set; }
			public string LastModificationUtc { get; set; }
			public string Type { get; set; }
			public string Descriptor { get; set; }
			public byte[] Content { get; set; }


			/// <summary>
			/// Parameterless constructor used when the item list is deserialized.
			/// </summary>
			public RepositoryItemEntry() { }

			public RepositoryItemEntry(TemplateRepositoryItem model, byte[] content)
			{
				this.ItemId = model.ItemId;
				// The time is written in invariant "s" form, yyyy-MM-ddTHH:mm:ss, with no zone
				// suffix.
				this.LastModificationUtc = model.LastModificationUtc.ToString("s", CultureInfo.InvariantCulture);
				this.Type = model.Type;
				this.Descriptor = model.Descriptor;

				this.Content = content;
			}
		}
	}
	#endregion
}
