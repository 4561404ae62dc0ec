using Newtonsoft.Json;
using evrilix.ReportServer.ClientApi.Services;

namespace evrilix.ReportServer.ClientApi.Objects
{
	/// <summary>
	/// Base class for all export profile objects
	/// </summary>
	public abstract class ExportProfileBase
	{
		/// <summary>
		/// Id of export profile to use
		/// </summary>
		public string Id { get; private set; }

		/// <summary>
		/// Name of profile (as shown in GUI clients)
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Shared mapping of Id and Name for export and print profiles.
		/// </summary>
		internal ExportProfileBase(ExportProfileService.ExportProfileEntryBase dto)
		{
			Id = dto.Id;
			Name = dto.Name;
		}

		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// Represents an export profile
	/// </summary>
	public class ExportProfile : ExportProfileBase
	{
		/// <summary>
		/// MIME type of export profile's content
		/// </summary>
		public string MimeType { get; private set; }

		/// <summary>
		/// Adds the MIME type, which print profiles do not have.
		/// </summary>
		internal ExportProfile(ExportProfileService.ExportProfileEntry dto) : base(dto)
		{
			MimeType = dto.MimeType;
		}
	}
	
	/// <summary>
	/// Represents a print profile
	/// </summary>
	public class PrintOnServerProfile : ExportProfileBase
	{
		internal PrintOnServerProfile(ExportProfileService.PrinterProfileEntry dto) : base(dto)
		{
		}
	}
}
