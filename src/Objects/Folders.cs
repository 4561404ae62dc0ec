using System.Collections.Generic;

namespace evrilix.ReportServer.ClientApi.Objects
{
	/// <summary>
	/// Represent a folder and its content. Use the Description property to get more information about this folder. Filled by <see cref="IReportTemplateService.FindTemplatesAsync(string)"/>
	/// </summary>
	public class ReportTemplateFolder : FolderBase<ReportTemplate>
	{
		/// <summary>
		/// The description given to this folder
		/// </summary>
		public string Description { get; }

		/// <summary>
		/// Folder contents are passed in already loaded; the folder sends no requests.
		/// </summary>
		internal ReportTemplateFolder(string id, string name, string description, IEnumerable<ReportTemplate> templates) : base(id, name, templates)
		{
			Description = description;
		}
	}
	/// <summary>
	/// Represent a folder and its content. Use the Description property to get more information about this folder. Filled by <see cref="IDataSourceService.FindDataSourcesAsync(string)"/>
	/// </summary>
	public class DataSourceFolder : FolderBase<DataSource>
	{
		/// <summary>
		/// The description given to this folder
		/// </summary>
		public string Description { get; }

		/// <summary>
		/// Same structure as the template folder, holding data sources instead.
		/// </summary>
		internal DataSourceFolder(string id, string name, string description, IEnumerable<DataSource> dataSources) : base(id, name, dataSources)
		{
			Description = description;
		}
	}

	/// <summary>
	/// Represent a base folder. Base class for <see cref="ReportTemplateFolder"/> and <see cref="DataSourceFolder"/>
	/// </summary>
	public abstract class FolderBase<T>
	{
		/// <summary>
		/// The ID of this folder
		/// </summary>
		public string Id { get; }
		/// <summary>
		/// The name of this folder
		/// </summary>
		public string Name { get; }
		/// <summary>
		/// The items contained in this folder
		/// </summary>
		public IEnumerable<T> SubItems { get; }

		/// <summary>
		/// SubItems is stored as given; it is not copied, so a lazy sequence stays lazy.
		/// </summary>
		internal FolderBase(string id, string name, IEnumerable<T> subItems)
		{
			Id = id;
			Name = name;
			SubItems = subItems;
		}
	}
}
