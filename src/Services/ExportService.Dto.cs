using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
#pragma warning disable CS1591

	internal partial class ExportService
	{
		/// <summary>
		/// Wire shape of an export: the request sends ExportProfileId, the answer fills the rest.
		/// </summary>
		public class ExportResultDto
		{
			public string ExportProfileId { get; set; }

			public bool IsFromCache { get; set; }
			/// <summary>
			/// "s"-format timestamp, parsed by the ExportResult constructor.
			/// </summary>
			public string ExpiresOnUtc { get; set; }
			public string[] FileUrls { get; set; }
			public string[] RelativeFilePaths { get; set; }
			public string FirstPageFilePath { get; set; }

			internal static ExportResultDto FromExportRequest(PreparedReport preparedReport)
			{
				return new ExportResultDto { ExportProfileId = preparedReport.ExportProfileId };
			}
		}
	}
}
