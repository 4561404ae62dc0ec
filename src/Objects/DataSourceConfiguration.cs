using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace evrilix.ReportServer.ClientApi.Objects
{
	/// <summary>
	/// Abstract base class for the configuration data of data sources
	/// </summary>
	/// <remarks>Currently, this class is only used for storing data source configurations of type <see cref="SerializedDataProviderConfiguration"/>.</remarks>
	public abstract class DataSourceConfiguration
	{
		/// <summary>
		/// Set by the constructor; each configuration belongs to exactly one data source.
		/// </summary>
		private readonly DataSource _parentDataSource;

		/// <summary>
		/// Creates or updates the data source configuration object on the server
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown when the data source has not yet been created on the server</exception>
		public async Task CreateOrUpdateAsync()
		{
			if (_parentDataSource == null)
				throw new InvalidOperationException("This object has no parent data source. If you encounter this exception, you've found a bug in the ClientApi.");

			await _parentDataSource.SetConfigurationAsync(this);
		}

		/// <param name="parentDataSource">Will be checked if it has been created yet</param>
		protected DataSourceConfiguration(DataSource parentDataSource)
		{
			// Throws for an unsaved parent, so configurations can only be built for created
			// sources.
			if (!parentDataSource.IsCreatedOnServer)
				throw new InvalidOperationException("The data source needs to be created on the server first. Please call CreateOrUpdateAsync first.");

			_parentDataSource = parentDataSource;
		}

		internal static DataSourceConfiguration GetConfigurationObjectForDataSourceType(DataSource parentDataSource)
		{
			// Only SerializedDataProvider has a configuration class; every other type throws.
			if (parentDataSource.DataSourceType == DataSourceTypes.SerializedDataProvider)
			{
				return new SerializedDataProviderConfiguration(parentDataSource);
			}
			else
			{
				throw new NotImplementedException($"No configuration class is known for the data source type '{parentDataSource.DataSourceType}'. This is probably a bug in the ClientApi library.");
			}
		}
	}
}
