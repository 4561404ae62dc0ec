using System.Linq;
using static evrilix.ReportServer.ClientApi.Services.ManagementService;


namespace evrilix.ReportServer.ClientApi.Objects
{
    public sealed class TemplateFolder : FolderBase<TemplateFolder>
    {
        /// <summary>
        /// Same value as DatasourceFolder.RootFolderId; changing one does not change the other.
        /// </summary>
        public const string RootFolderId = "85AB7DEF-09F1-49D5-84E2-97188294425A";

        /// <summary>
        /// Builds the folder and, recursively, its sub-folders from the server's tree.
        /// </summary>
        internal TemplateFolder(FolderEntry entry) : base(entry.Id, entry.Name, entry.SubFolders.Select(f => new TemplateFolder(f)).ToList())
        {
        }
    }
}
