/*
 * Describes one item of a repository session and saves or reads it through that session, which
 * checks before each call that it is still open.
 */
using static evrilix.ReportServer.ClientApi.Services.RepositoryService;
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;

namespace evrilix.ReportServer.ClientApi.Objects
{
    public class TemplateRepositoryItem
    {
        private readonly RepositorySession _container;
        public string ItemId { get; private set; }
        public DateTime LastModificationUtc { get; set; }
        public string Type { get; set; }
        public string Descriptor { get; set; }

        internal TemplateRepositoryItem(RepositorySession container, string itemId, string type)
        {
            _container = container;
            ItemId = itemId;
            Type = type;
        }

        /// <summary>
        /// Builds an item from a server entry; LastModificationUtc must be in the sortable "s"
        /// pattern or ParseExact throws FormatException.
        /// </summary>
        internal TemplateRepositoryItem(RepositorySession container, RepositoryItemEntry dto) : this(container, dto.ItemId, dto.Type)
        {
            LastModificationUtc = DateTime.ParseExact(dto.LastModificationUtc, "s", CultureInfo.InvariantCulture);
            Descriptor = dto.Descriptor;
        }

        /// <summary>
        /// Both save methods use the same session call; the properties-only save passes null
        /// content.
        /// </summary>
        public async Task SavePropertiesAsync() { await _container.CreateOrUpdateItemAsync(this, null); }
        public async Task SavePropertiesAndContentAsync(byte[] fileContent) { await _container.CreateOrUpdateItemAsync(this, fileContent); }

        public async Task<Stream> GetContentStreamAsync() { return await _container.GetContentStreamAsync(this); }
    }
}
