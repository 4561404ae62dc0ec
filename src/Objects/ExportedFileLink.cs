using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Services;

namespace evrilix.ReportServer.ClientApi.Objects
{
	/// <summary>
	/// Represents one output of the export that can be downloaded from the server
	/// </summary>
	public class ExportedFileLink
	{
		private readonly IReportServerClientInternal _client;

		/// <summary>
		/// Url of the exported file
		/// </summary>
		public string DownloadUri { get; private set; }
		/// <summary>
		/// relative path of the exported file, i.e. including subdirectories with index files
		/// </summary>
		public string RelativeFilePath { get; private set; }

		internal ExportedFileLink(IReportServerClientInternal client, string downloadUri, string relFilePathToBase)
		{
			_client = client;
			DownloadUri = downloadUri;
			RelativeFilePath = relFilePathToBase;
		}

		/// <summary>
		/// Downloads the file to the given path on local hard disk
		/// </summary>
		/// <param name="outputFilePath">Target file path</param>
		public async Task DownloadAsync(string outputFilePath)
		{
			await DownloadAsync(outputFilePath, CancellationToken.None);
		}

		/// <summary>
		/// Downloads the file to the given path on local hard disk
		/// </summary>
		/// <param name="outputFilePath">Target file path</param>
		/// <param name="cancelToken">An asynchronous cancel token (i.e. CancellationTokenSource.Token) to cancel the upload/download of large files</param>
		public async Task DownloadAsync(string outputFilePath, CancellationToken cancelToken)
		{
			// The response is disposed after copying, so the body is streamed to disk once.
			using (var response = await _client.CreateRequest(HttpMethod.Get, DownloadUri).SetCancellationToken(cancelToken).SendAsync())
			{
				await ApiErrorHelper.ThrowForHttpErrorAsync(response);

				// FileMode.Create overwrites an existing file, and the file is locked until the
				// copy ends.
				using (FileStream fs = new FileStream(outputFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					await response.Content.CopyToAsync(fs);
				}
			}
		}
	}
}
