/*
 * Implements the management calls over HTTP: folder trees, messages, and backup export and import.
 * Each method builds a request through the client and sends it. It then passes the response to
 * ApiErrorHelper, so error statuses become exceptions before any body is read. Both folder calls
 * go through GetFolderTreeAsync, which returns the raw FolderEntry tree that TemplateFolder or
 * DatasourceFolder then wraps.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
	#region Internal (i.e. hidden) Members
#pragma warning disable CS1591

	internal interface IManagementServiceInternal : IManagementService
	{
	}

	internal class ManagementService : IManagementServiceInternal
	{
		internal ManagementService(IReportServerClientInternal client)
		{
			_client = client;
		}

		private readonly IReportServerClientInternal _client;

		public async Task<TemplateFolder> GetReportTemplateFoldersAsync()
		{
			return new TemplateFolder(await GetFolderTreeAsync("api/v1/templatefolders"));
		}

		public async Task<DatasourceFolder> GetDatasourceFoldersAsync()
		{
			return new DatasourceFolder(await GetFolderTreeAsync("api/v1/datasourcefolders"));
		}

		private async Task<FolderEntry> GetFolderTreeAsync(string path)
		{
			var response = await _client.CreateRequest(HttpMethod.Get, path).RequireJsonResponse().SendAsync();
			await ApiErrorHelper.ThrowForHttpErrorAsync(response);

			return await response.DeserializeTo<FolderEntry>();
		}

		public async Task<IEnumerable<Message>> GetMessages(MessageType messageType)
		{
			// The enum's ToString gives its member name, so the query carries the name rather than
			// the number, and it is not URL-encoded.
			var response = await _client.CreateRequest(HttpMethod.Get, "api/v1/messages", "type=" + messageType).RequireJsonResponse().SendAsync();
			await ApiErrorHelper.ThrowForHttpErrorAsync(response);

			return await response.DeserializeTo<List<Message>>();
		}

		public Task<Stream> Export(string password = "")
		{
			// A null template list asks for all templates, as ExportRequestEntry documents.
			return Export(null, password);
		}

		public async Task<Stream> Export(List<string> templates, string password = "")
		{
			var response = await _client.CreateRequest(HttpMethod.Post, "api/v1/management/export")
				.SetJsonContent(new ExportRequestEntry { Templates = templates, Password = password }).SendAsync();
			await ApiErrorHelper.ThrowForHttpErrorAsync(response);

			// The caller owns the stream and must dispose it.
			return await response.Content.ReadAsStreamAsync();
		}

		public Task<ImportResult> Import(Stream stream, string password = "")
		{
			return Import(stream, new ImportRequest { Password = password });
		}

		public async Task<ImportResult> Import(Stream stream, ImportRequest request)
		{
			var httpRequest = _client.CreateRequest(HttpMethod.Post, "api/v1/management/import").RequireJsonResponse();
			// Sent as multipart form data. The serialized ImportRequest goes in a part named
			// request, and the backup stream goes in a file part named file with the file name
			// backup. The stream is only read when the request is sent.
			httpRequest.Content = new MultipartFormDataContent
			{
				{ new StringContent(JsonConvert.SerializeObject(request, _client.DefaultJsonSerializerSettings)), "request" },
				{ new StreamContent(stream), "file", "backup" }
			};

			var response = await httpRequest.SendAsync();
			await ApiErrorHelper.ThrowForHttpErrorAsync(response);

			return await response.DeserializeTo<ImportResult>();
		}

		/// <summary>
		/// Wire shape of the backup export request; null templates means all.
		/// </summary>
		public class ExportRequestEntry
		{
			public List<string> Templates { get; set; }
			public string Password { get; set; }
		}

		/// <summary>
		/// Wire shape of one folder with its sub-folders.
		/// </summary>
		public class FolderEntry
		{
			public string Id { get; set; }
			public string Name { get; set; }
			public List<FolderEntry> SubFolders { get; set; }
		}
	}
	#endregion
}
