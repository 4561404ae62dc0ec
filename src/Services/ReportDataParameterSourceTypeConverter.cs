using System;
using Newtonsoft.Json;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
	/// <summary>
	/// Reads <see cref="ReportDataParameterSourceType"/> from its name (in any case) or its number,
	/// and writes its name.
	/// </summary>
	internal class ReportDataParameterSourceTypeConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(ReportDataParameterSourceType);
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Integer)
				return (ReportDataParameterSourceType)Convert.ToInt32(reader.Value);

			return (ReportDataParameterSourceType)Enum.Parse(typeof(ReportDataParameterSourceType), reader.Value.ToString(), true);
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			writer.WriteValue(value.ToString());
		}
	}
}
