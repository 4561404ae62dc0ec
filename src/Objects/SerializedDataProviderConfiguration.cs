using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;

namespace evrilix.ReportServer.ClientApi.Objects
{
	/// <summary>
	/// Configuration object representing the configuration for a data source of type <see cref="DataSourceTypes.SerializedDataProvider"/>
	/// </summary>
	public class SerializedDataProviderConfiguration : DataSourceConfiguration
	{
		internal SerializedDataProviderConfiguration(DataSource parentDataSource) : base(parentDataSource)
		{
		}

		/// <summary>
		/// Type name of the stored data provider (e.g. 'DataView')
		/// </summary>
		public string TypeName { get; set; }

		/// <summary>
		/// Serialized data provider content (in JSON format)
		/// </summary>
		public string JsonData { get; set; }

		/// <summary>
		/// Stores the passed List & Label data provider object to configuration properties <see cref="TypeName"/> and <see cref="JsonData"/>.
		/// </summary>
		/// <remarks>
		/// Only List & Label data provider instances are supported (i.e. having namespace evrilix.ListLabel.DataProviders...).
		/// Prerequisites for serializable data providers are:
		/// 1. They must be serializable (using the JSON.NET library so that the <see cref="ISerializable"/> interface or the <see cref="DataContractAttribute"/> may be used)
		/// 2. JSON.NET properties must all work with get/set methods - this means no constructor arguments and no write-only properties.
		/// 3. A parameterless constructor must exist
		/// </remarks>
		public void InitializeFromDataProvider(object llDataProviderInstance)
		{
			if (llDataProviderInstance == null)
			{
				throw new ArgumentNullException(nameof(llDataProviderInstance));
			}

			// The checks use interface and assembly names instead of type references, so the
			// provider library need not be referenced here.
			var reflectionData = llDataProviderInstance.GetType().GetTypeInfo();

			bool implementsIDataProvider = false;
			bool isSerializable = false;
			foreach (Type implementedInterface in reflectionData.ImplementedInterfaces)
			{
				if (implementedInterface.FullName == "evrilix.Reporting.DataProviders.IDataProvider")
				{
					implementsIDataProvider = true;
				}

				if (implementedInterface.FullName == "System.Runtime.Serialization.ISerializable")
				{
					isSerializable = true;
				}
			}

			// The assembly name is a prefix test only, so any assembly whose name starts with this
			// text passes.
			bool isLLDataProviderInstance = reflectionData.Assembly.GetName().Name.StartsWith("evrilix.ListLabel");

			if (!isLLDataProviderInstance)
			{
				throw new NotSupportedException("Only the data providers included in List & Label are supported.");
			}

			if (!implementsIDataProvider)
			{
				throw new NotSupportedException("Only List & Label data providers are supported for this data source type (implementing evrilix.Reporting.DataProviders.IDataProvider).");
			}

			if (!isSerializable)
			{
				throw new NotSupportedException("This data provider does not support serialization and therefore may not be used as data source for evrilix Report Server.");
			}

			// Serialized with default Json.NET settings; TypeName is the short type name, without
			// namespace.
			JsonData = JsonConvert.SerializeObject(llDataProviderInstance);
			TypeName = reflectionData.Name;
		}
	}
}
