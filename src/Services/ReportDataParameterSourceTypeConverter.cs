using System;
using Newtonsoft.Json.Converters;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
	/// <summary>
	/// Reads <see cref="ReportDataParameterSourceType"/> from its name (in any case) or its number,
	/// and writes its name.
	/// </summary>
	internal class ReportDataParameterSourceTypeConverter : StringEnumConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(ReportDataParameterSourceType);
		}
	}
}
