/*
 * Loads the export profiles and the print-on-server profiles from the server and wraps each JSON
 * entry in its public profile object. Both lookups take the same steps: GET the list, throw
 * through ApiErrorHelper on an HTTP error, deserialize a list of entries, and map each entry to an
 * ExportProfile or a PrintOnServerProfile. The GetAllFor methods only forward to these two
 * lookups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Objects;
using Newtonsoft.Json;
using PrintProfileEntry = evrilix.ReportServer.ClientApi.Services.ExportProfileService.PrinterProfileEntry;

namespace evrilix.ReportServer.ClientApi.Services
{
	#region API
	/// <summary>
	/// Provides access to the API functions regarding access profile management
	/// </summary>
	public partial interface IExportProfileService
	{
		/// <summary>
		/// Returns the available built-in and user-defined export profiles. User-defined export profiles are both, available over evrilix Report Server and directly via the List & Label API.
		/// </summary>
		/// <exception cref="ReportServerNotFoundException"/>
		Task<IEnumerable<ExportProfile>> GetExportProfilesAsync();

		/// <summary>
		/// Injects management
		/// </summary>
		void AddCustomOperations(ICustomOperationService customOperationsService);
	}
	#endregion

	#region Internal (i.e. hidden) Members
#pragma warning disable CS1591

	internal interface IExportProfileServiceInternal : IExportProfileService
	{
		Task<IEnumerable<PrintOnServerProfile>> GetPrintProfilesAsync();
	}

	internal class ExportProfileService : IExportProfileServiceInternal
	{
		internal ExportProfileService(IReportServerClientInternal client)
		{
			_client = client;
		}

		private readonly IReportServerClientInternal _client;

		public async Task<IEnumerable<ExportProfile>> GetExportProfilesAsync()
		{
			var response = await _client.CreateRequest(HttpMethod.Get, $"api/v1/exportprofiles").RequireJsonResponse().SendAsync();
			await ApiErrorHelper.ThrowForHttpErrorAsync(response);

			var entries = await response.DeserializeTo<List<ExportProfileEntry>>();

			// The mapping is deferred, so each enumeration of the result creates fresh
			// ExportProfile objects from the same deserialized list.
			return entries.Select(i => new ExportProfile(i));
		}

		public async Task<IEnumerable<PrintOnServerProfile>> GetPrintProfilesAsync()
		{
			var response = await _client.CreateRequest(HttpMethod.Get, $"api/v1/printprofiles").RequireJsonResponse().SendAsync();
			await ApiErrorHelper.ThrowForHttpErrorAsync(response);

			// PrintProfileEntry is the alias declared at the top of the file for
			// PrinterProfileEntry.
			var entries = await response.DeserializeTo<List<PrintProfileEntry>>();

			return entries.Select(i => new PrintOnServerProfile(i));
		}

		public Task<IEnumerable<ExportProfile>> GetAllForExportAsync()
		{
			return GetExportProfilesAsync();
		}

		public Task<IEnumerable<PrintOnServerProfile>> GetAllForPrintOnServerAsync()
		{
			return GetPrintProfilesAsync();
		}

		public void AddCustomOperations(ICustomOperationService customOperationsService)
		{
			_customOperations = customOperationsService;
		}

		ICustomOperationService _customOperations;


		/// <summary>
		/// Both entry kinds share Id and Name, which the ExportProfileBase constructor copies. Only
		/// export entries add a MimeType.
		/// </summary>
		public class ExportProfileEntryBase
		{
			public string Id { get; set; }
			public string Name { get; set; }
		}

		public class ExportProfileEntry : ExportProfileEntryBase
		{
			public string MimeType { get; set; }
		}

		/// <summary>
		/// Adds nothing to the base entry, so a print profile carries only Id and Name.
		/// </summary>
		public class PrinterProfileEntry : ExportProfileEntryBase { }
	}
	#endregion
}
