using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Services;

namespace evrilix.ReportServer.ClientApi.Objects
{
	/// <summary>
	/// Provides entry points for executing the export
	/// </summary>
	public class PreparedReport
	{
		private readonly IReportServerClientInternal _client;
		/// <summary>
		/// ExportProfileId is optional and has a private setter, so it stays null when created
		/// through PrepareReport.
		/// </summary>
		internal PreparedReport(IReportServerClientInternal client, string reportTemplateId, string exportProfileId = null)
		{
			_client = client;
			ReportTemplateId = reportTemplateId;
			ExportProfileId = exportProfileId;
			// Starts empty; callers fill it in before exporting and each entry becomes a
			// "$name=value" query pair.
			ReportParameters = new Dictionary<string, object>();
		}

		/// <summary>
		/// Report template ID of the report to export
		/// </summary>
		public string ReportTemplateId { get; private set; }
		/// <summary>
		/// Export profile ID to use for the export
		/// </summary>
		public string ExportProfileId { get; private set; }

		/// <summary>
		/// Report parameters to be used in the export
		/// </summary>
		public IDictionary<string, object> ReportParameters { get; private set; }

		/// <summary>
		/// Determines whether caching is to be completely disabled
		/// </summary>
		public bool DisableCaching { get; set; }

		/// <summary>
		/// Request that the file(s) are returned as zip archive
		/// </summary>
		public bool RequestZipArchive { get; set; }

		/// <summary>
		/// Executes the export
		/// </summary>
		public async Task<ExportResult> ExportAsync()
		{
			return await _client.Exporter.ExportAsync(this);
		}

		/// <summary>
		/// Executes the printing of the report on the server
		/// </summary>
		public async Task PrintOnServerAsync()
		{
			await _client.Exporter.PrintOnServerAsync(this);
		}

		/// <summary>
		/// Collects the report parameters from the current template
		/// </summary>
		public async Task<IEnumerable<ReportDataParameter>> FetchReportParameters()
		{
			return await _client.Exporter.GetReportParametersAsync(this);
		}
	}
}
