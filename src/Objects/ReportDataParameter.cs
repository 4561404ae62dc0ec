using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using evrilix.ReportServer.ClientApi.Services;

namespace evrilix.ReportServer.ClientApi.Objects
{
	/// <summary>
	/// Represents an API report parameter
	/// </summary>
	public class ReportDataParameter
	{
		/// <summary>
		/// Internal guid of the parameter
		/// </summary>
		public string Guid { get; set; }
		/// <summary>
		/// Guid of the containing parameter, if it is a sub-parameter
		/// </summary>
		public string ParentGuid { get; set; }

		/// <summary>
		/// Name of the parameter displayed in the user interface (total path for sub-parameters)
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// Long text giving more information about the parameter
		/// </summary>
		public string HelpText { get; set; }
		/// <summary>
		/// Dynamically determines whether this parameter is currently visible. 
		/// </summary>
		/// <remarks>It is not suggested to override this value!</remarks>
		[JsonProperty]
		public bool IsVisible { get; internal set; }

		/// <summary>
		/// Gets/Sets the current parameter value.
		/// </summary>
		public object Value { get; set; }
		/// <summary>
		/// Gets the available choices to the parameter
		/// </summary>
		public IEnumerable<Choice> Choices { get; set; }

		/// <summary>
		/// Determines whether multiple out of <see cref="Choices"/> may be selected
		/// </summary>
		public bool SelectMultiple { get; set; }
		/// <summary>
		/// Whether the parameter may be completely empty
		/// </summary>
		public bool MayBeEmpty { get; set; }
		/// <summary>
		/// Whether the parameter may be NULL (i.e. no value was selected)
		/// </summary>
		public bool MayBeNull { get; set; }

		/// <summary>
		/// Describes the source type of the parameter options to allow the same UI as in WebDesigner 
		/// </summary>
		public ReportDataParameterSourceMode SourceMode { get; set; }

		/// <summary>
		/// Describes the source type of the parameter options to allow the same UI as in WebDesigner 
		/// </summary>
		public ReportDataParameterSourceType SourceType { get; set; }

		/// <summary>
		/// Informs about the user interface components required to change the parameter value
		/// </summary>
		public ReportDataParameterControlType ControlType { get; set; }
	}	
}
