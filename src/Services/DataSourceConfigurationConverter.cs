/*
 * Serializes one data source configuration with the owning data source's identity merged in.
 * WriteJson writes Id and DataSourceType first, then each public instance property of the value,
 * found by reflection. Null properties are skipped only when the serializer ignores nulls. The
 * converter is built per configuration, matches only that configuration's exact runtime type, and
 * cannot read.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
	/// <summary>
	/// Writes a data source configuration as one object: the parent data source's Id and
	/// DataSourceType, followed by the configuration's public properties.
	/// </summary>
	internal class DataSourceConfigurationConverter : JsonConverter
	{
		private readonly DataSource _dataSource;
		private readonly DataSourceConfiguration _configuration;

		internal DataSourceConfigurationConverter(DataSource dataSource, DataSourceConfiguration configuration)
		{
			_dataSource = dataSource;
			_configuration = configuration;
		}

		public override bool CanConvert(Type objectType)
		{
			// This is an exact type match, so a subclass or base class of the configuration is not
			// handled by this converter.
			return objectType == _configuration.GetType();
		}

		public override bool CanRead => false;

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteStartObject();
			writer.WritePropertyName("Id");
			writer.WriteValue(_dataSource.Id);
			writer.WritePropertyName("DataSourceType");
			serializer.Serialize(writer, _dataSource.DataSourceType);

			// Property names are written as declared; JSON attributes on the properties are not
			// consulted by this loop.
			foreach (PropertyInfo property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				object propertyValue = property.GetValue(value);
				if (propertyValue == null && serializer.NullValueHandling == NullValueHandling.Ignore)
					continue;

				writer.WritePropertyName(property.Name);
				serializer.Serialize(writer, propertyValue);
			}

			writer.WriteEndObject();
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			throw new NotSupportedException();
		}
	}
}
