/*
 * Holds the outcome of an import as counts per object category. ImportResult has one
 * ImportResultDetails property per category, and each of those pairs an imported count with a
 * skipped count. Both types are plain settable containers with no logic of their own.
 */
using Newtonsoft.Json;

namespace evrilix.ReportServer.ClientApi.Objects
{
	/// <summary>
	/// Contains the numbers of imported and skipped entries per object type of an import
	/// </summary>
	public sealed class ImportResult
	{
		/// <summary>
		/// Each category property stays null until it is assigned, so check it before reading its
		/// counts.
		/// </summary>
		public ImportResultDetails Users { get; set; }
		public ImportResultDetails RecentlyUsed { get; set; }
		public ImportResultDetails Printers { get; set; }
		public ImportResultDetails LoginStats { get; set; }
		public ImportResultDetails DomainAccounts { get; set; }
		public ImportResultDetails IntegratedAccounts { get; set; }
		public ImportResultDetails GroupUsers { get; set; }
		public ImportResultDetails Groups { get; set; }
		public ImportResultDetails GroupRights { get; set; }
		public ImportResultDetails DataSources { get; set; }
		public ImportResultDetails DataSourceGroups { get; set; }
		public ImportResultDetails DataSourceFolders { get; set; }
		public ImportResultDetails Connections { get; set; }
		public ImportResultDetails ReportTemplates { get; set; }
		public ImportResultDetails TemplateFolders { get; set; }
		public ImportResultDetails TemplateGroups { get; set; }
		public ImportResultDetails TemplateDataSources { get; set; }
		public ImportResultDetails TemplateElements { get; set; }
		public ImportResultDetails TemplateHistory { get; set; }
		public ImportResultDetails TemplateRepoItems { get; set; }
		public ImportResultDetails TemplateRepoSnapshots { get; set; }
		public ImportResultDetails ReportElements { get; set; }
		public ImportResultDetails ElementFolders { get; set; }
		public ImportResultDetails ExportConfigs { get; set; }
	}

	/// <summary>
	/// One pair of counts for a single category of imported objects.
	/// </summary>
	public sealed class ImportResultDetails
	{
		/// <summary>
		/// Both counts are plain ints and are 0 when not set.
		/// </summary>
		public int Imported { get; set; }
		public int Skipped { get; set; }
	}
}
