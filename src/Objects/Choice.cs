namespace evrilix.ReportServer.ClientApi.Objects
{
	/// <summary>
	/// Represents an available choice to a report parameter. Used for getting and setting values of report parameters.
	/// </summary>
	public class Choice
	{
		/// <summary>
		/// The value of the parameter this object describes, used to identify the choice. Can only be empty if <see cref="ReportDataParameter.MayBeNull"/> is set to false. If <see cref="ReportDataParameter.SelectMultiple"/> is true, there may not be any empty key an a choice assigned to the parameter.
		/// </summary>
		public string Key { get; set; }
		/// <summary>
		/// Readable description that may be shown to the user in a combobox or multiline list box
		/// </summary>
		public string Value { get; set; }
		/// <summary>
		/// Dynamically determines whether this choice is currently selected. May be changed by calling <see cref="ReportDataParameter.SetChoices(System.Collections.Generic.IEnumerable{Choice})"/>.
		/// </summary>
		public bool IsSelected { get; set; }
	}
}
