using evrilix.ReportServer.ClientApi.Services.ManagementService;
using system = System.Threading.Tasks;

namespace evrilix.ReportServer.ClientApi.Objects
{
    public sealed class DatasourceFolder : FolderBase<DatasourceFolder>
    {
        /// <summary>
        /// Same value as TemplateFolder.RootFolderId; changing one does not change the other.
        /// </summary>
        public const string RootFolderId = "85AB7DEF-09F1-49D5-84E2-97188294425A";
    }
}
