using Newtonsoft.Json;

namespace evrilix.ReportServer.ClientApi.Objects
{
	/// <summary>
	/// Provides import arguments for the import via API
	/// </summary>
	public sealed class ImportRequest
	{
		/// <summary>
		/// Authentication data for the source database connection. If empty, login will be tried using the restored service account over an integrated identity
		/// </summary>
		public string DatabaseUsername { get; set; }
		/// <summary>
		/// Authentication data for the source database connection
		/// </summary>
		public string DatabasePassword { get; set; }
		/// <summary>
		/// Encryption password to decrypt secrets stored in the database. Must be given even if <see cref="DatabaseUsername"/> and <see cref="DatabasePassword"/> are empty
		/// </summary>
		public string Password { get; set; }
	}
}
