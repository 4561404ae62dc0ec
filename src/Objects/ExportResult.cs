using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Services;

namespace evrilix.ReportServer.ClientApi.Objects
{
	/// <summary>
	/// Contains the (partial) result of an export including file links to exported data
	/// </summary>
	public class ExportResult : IDisposable
	{
		/// <summary>
		/// Whether the response contains a cached result
		/// </summary>
		public bool IsFromCache { get; private set; }
		/// <summary>
		/// Until when the exported files are available to download using the links in <see cref="ExportedFileLinks"/>
		/// </summary>
		public DateTime ExpirationDateUtc { get; private set; }
		/// <summary>
		/// The first page of the output as HTML (not available for all exporters, i.e. not PDF), or null if there is no HTML output
		/// </summary>
		public ExportedFileLink FirstPageFileLink { get; private set; }
		/// <summary>
		/// Array containing links to the exported data (all available pages)
		/// </summary>
		public IReadOnlyCollection<ExportedFileLink> ExportedFileLinks { get; private set; }

		internal ExportResult(IReportServerClientInternal client, ExportService.ExportResultDto dto)
		{
			IsFromCache = dto.IsFromCache;
			// The "s" format has no zone, so the kind is forced to UTC.
			ExpirationDateUtc = DateTime.SpecifyKind(DateTime.ParseExact(dto.ExpiresOnUtc, "s", CultureInfo.InvariantCulture), DateTimeKind.Utc);

			List<ExportedFileLink> exportedFileLinks = new List<ExportedFileLink>(dto.FileUrls.Length);
			// RelativeFilePaths is indexed by the same index as FileUrls and must be at least as
			// long.
			for (int i = 0; i < dto.FileUrls.Length; ++i)
			{
				var entry = new ExportedFileLink(client, dto.FileUrls[i], dto.RelativeFilePaths[i]);

				exportedFileLinks.Add(entry);

				// FirstPageFileLink stays null when no path matches; if several match, the last
				// one wins.
				if (entry.RelativeFilePath == dto.FirstPageFilePath)
					FirstPageFileLink = entry;
			}

			ExportedFileLinks = exportedFileLinks;
		}

		/// <summary>
		/// Downloads all files in <see cref="ExportedFileLinks"/> to the specified output directory
		/// </summary>
		public async Task DownloadFilesAsync(string outputDirectory)
		{
			await DownloadFilesAsync(outputDirectory, CancellationToken.None);
		}

		/// <summary>
		/// Downloads all files in <see cref="ExportedFileLinks"/> to the specified output directory
		/// </summary>
		public async Task DownloadFilesAsync(string outputDirectory, CancellationToken cancelToken)
		{
			List<Task> downloadTasks = new List<Task>();
			foreach (var fileEntry in ExportedFileLinks)
			{
				// All files download in parallel; the first failure surfaces through WhenAll after
				// all tasks finish.
				Task task = Task.Run(async () =>
				{
					string targetPath = GetTargetPath(outputDirectory, fileEntry.RelativeFilePath);
					Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
					await fileEntry.DownloadAsync(targetPath, cancelToken);
				});
				downloadTasks.Add(task);
			}

			await Task.WhenAll(downloadTasks);
		}

		private static string GetTargetPath(string outputDirectory, string relativeFilePath)
		{
			// An empty directory means the current one.
			string baseDir = Path.GetFullPath(outputDirectory.Length == 0 ? "." : outputDirectory);
			string basePrefix = baseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string targetPath = Path.GetFullPath(Path.Combine(baseDir, relativeFilePath));

			// Rejects paths that leave the output directory, e.g. "../x.htm"; the trailing
			// separator also stops a match on a sibling named "outX".
			if (!targetPath.StartsWith(basePrefix, StringComparison.Ordinal))
				throw new InvalidDataException($"The file path '{relativeFilePath}' does not lie within the output directory.");

			return targetPath;
		}

		/// <summary>
		///Does nothing at the moment
		/// </summary>
		public void Dispose()
		{

		}
	}
}
