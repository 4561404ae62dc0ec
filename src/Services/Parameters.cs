using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using evrilix.ReportServer.ClientApi.Objects;

namespace evrilix.ReportServer.ClientApi.Services
{
#pragma warning disable CS1591

	internal static class Parameters
	{
		internal static string GetUrlParamsForReportParameters(IDictionary<string, object> parameters)
		{
			var sb = new StringBuilder(300);

			foreach (var param in parameters)
			{
				// Every pair, the first included, starts with "&", so the result can be appended
				// to a preceding query text. Each name gets a "$" prefix and is URL-escaped.
				sb.AppendFormat("&${0}=", Uri.EscapeDataString(param.Key));

				if (param.Value is DateTime value)
				{ 
					// Dates are written in invariant "s" format, e.g. 2021-03-04T05:06:07; a null
					// value is sent as an empty value.
					sb.Append(value.ToString("s", CultureInfo.InvariantCulture));
				}
				else if (param.Value is IEnumerable<string> values)
				{
					// A string list becomes one escaped value joined by ';', e.g. ["a","b"] →
					// a%3Bb.
					sb.Append(Uri.EscapeDataString(string.Join(";", values)));
				}
				else
				{
					sb.Append(Uri.EscapeDataString(param.Value?.ToString() ?? string.Empty));
				}
			}

			return sb.ToString();
		}
	}
}
