/*
 * Runs report exports, server-side printing and parameter lookups for a template. PrepareReport or
 * PrepareExport creates a PreparedReport bound to this client. Its methods call back into
 * ExportAsync, PrintOnServerAsync and GetReportParametersAsync here, which send its template id,
 * flags and ReportParameters to the server. Report parameters go into the query string through
 * Parameters.GetUrlParamsForReportParameters, whose output starts every pair with "&" so it can
 * follow the fixed query fields.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
	#region API
	/// <summary>
	/// Provides access to the API functions except session handling (<see cref="IReportServerClient.Sessions"/>)
	/// </summary>
	/// <remarks>All functions require a valid session. See the functions on the Objects of <see cref="IReportServerClient.Sessions"/> for account management.</remarks>
	public partial interface IExportService
	{
		/// <summary>
		/// Prepares an export by providing an instance of <see cref="PreparedReport"/>. Call <see cref="PreparedReport.ExportAsync"/> or <see cref="PreparedReport.PrintOnServerAsync"/> to execute the export.
		/// </summary>
		/// <exception cref="ReportServerNotFoundException"/>
		/// <exception cref="ReportServerUnauthorizedException"/>
		/// <exception cref="InvalidCredentialException"/>
		PreparedReport PrepareReport(ReportTemplate reportTemplate);

		/// <summary>
		/// Injects management
		/// </summary>
		void AddCustomOperations(ICustomOperationService customOperationsService);
	}
	#endregion

	#region Internal (i.e. hidden) Members
#pragma warning disable CS1591

	internal partial interface IExportServiceInternal : IExportService
	{
	}

	internal partial class ExportService : IExportServiceInternal
	{
		internal ExportService(IReportServerClientInternal client)
		{
			_client = client;
		}

		private readonly IReportServerClientInternal _client;

		public PreparedReport PrepareReport(ReportTemplate reportTemplate)
		{
			// No export profile is set here, so a report prepared this way sends an empty
			// exportProfileId when it is printed on the server.
			return new PreparedReport(_client, reportTemplate.Id);
		}

		public PreparedReport PrepareExport(string reportTemplateId, string exportProfileId = null)
		{
			return new PreparedReport(_client, reportTemplateId, exportProfileId);
		}

		public async Task<IEnumerable<Choice>> GetChoicesOfParameterAsync(string templateID, string parameterGuid, string parent, string parentParent = null)
		{
			// parent is always sent, with a null becoming an empty value, while parentParent is
			// added only when it is not null. For example, parent "A B" with no parentParent gives
			// parent=A%20B.
			string query = "parent=" + Uri.EscapeDataString(parent ?? string.Empty);
			if (parentParent != null)
				query += "&parentParent=" + Uri.EscapeDataString(parentParent);

			var response = await _client.CreateRequest(
				HttpMethod.Get,
				$"api/v1/template/{Uri.EscapeDataString(templateID)}/parameters/{Uri.EscapeDataString(parameterGuid)}/choices", query)
				.RequireJsonResponse().SendAsync();

			await ApiErrorHelper.ThrowForHttpErrorAsync(response);

			return await response.DeserializeTo<List<Choice>>();
		}

		public async Task<ExportResult> ExportAsync(PreparedReport preparedReport)
		{
			// The flags are interpolated as True or False and the parameter pairs follow them. For
			// example, DisableCaching false, RequestZipArchive true and a parameter Year = 5 give
			// ?disablecaching=False&getAsZipArchive=True&$Year=5.
			var response = await _client.CreateRequest(
				HttpMethod.Post,
				$"api/v1/template/{preparedReport.ReportTemplateId}/export?disablecaching={preparedReport.DisableCaching}&getAsZipArchive={preparedReport.RequestZipArchive}{Parameters.GetUrlParamsForReportParameters(preparedReport.ReportParameters)}")
				.SetJsonContent(ExportResultDto.FromExportRequest(preparedReport))
				.RequireJsonResponse().SendAsync();

			await ApiErrorHelper.ThrowForHttpErrorAsync(response);

			var result = await response.DeserializeTo<ExportResultDto>();
			// ExportResult turns the reply's file URLs and relative paths into download links.
			return new ExportResult(_client, result);
		}

		public async Task<IEnumerable<ReportDataParameter>> GetReportParametersAsync(PreparedReport preparedReport)
		{
			var response = await _client.CreateRequest(
				HttpMethod.Post,
				$"api/v1/template/{preparedReport.ReportTemplateId}/reportparameters")
				.SetJsonContent(ExportResultDto.FromExportRequest(preparedReport))
				.RequireJsonResponse().SendAsync();

			await ApiErrorHelper.ThrowForHttpErrorAsync(response);

			// The body is read as raw text so it can be deserialized with the custom source type
			// converter. Null JSON values are ignored and leave the property defaults in place.
			var json = await response.Content.ReadAsStringAsync();

			var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Converters = new[] { new ReportDataParameterSourceTypeConverter() } };
			return JsonConvert.DeserializeObject<List<ReportDataParameter>>(json, settings);
		}

		public async Task PrintOnServerAsync(PreparedReport preparedReport)
		{
			// freezeFields carries the DisableCaching value. Nothing is read from the reply beyond
			// the status check.
			var response = await _client.CreateRequest(
				HttpMethod.Post,
				$"api/v1/template/{preparedReport.ReportTemplateId}/printonserver"
				+ $"?exportProfileId={preparedReport.ExportProfileId}&freezeFields={preparedReport.DisableCaching}{Parameters.GetUrlParamsForReportParameters(preparedReport.ReportParameters)}")
				.SendAsync();

			await ApiErrorHelper.ThrowForHttpErrorAsync(response);
		}

		public void AddCustomOperations(ICustomOperationService customOperationsService)
		{
			_customOperations = customOperationsService;
		}

		ICustomOperationService _customOperations;
	}
	#endregion
}
