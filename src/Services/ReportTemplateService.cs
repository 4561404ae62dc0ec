/*
 * Wraps the template endpoints under api/v1/templates: searching, fetching, listing recently used
 * templates, creating, patching and deleting templates, and reading or writing their data source
 * selection. Each call builds a request through the shared client and lets ApiErrorHelper throw on
 * error statuses. It maps ReportTemplateEntry objects to ReportTemplate objects that carry the
 * same client. Dates travel as strings in the "s" format with the invariant culture and are parsed
 * back the same way. NewTemplate builds a local template, and CreateTemplateAsync saves it and
 * marks it as created.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Objects;

// ReSharper disable UnusedAutoPropertyAccessor.Local - used for deserialization
namespace evrilix.ReportServer.ClientApi.Services
{
    internal class ReportTemplateService : IReportTemplateServiceInternal, IReportTemplateService
    {
        /// <summary>
        /// Limits checked on the client before any request is sent: the number of keywords and the
        /// length of the joined search text.
        /// </summary>
        private const int MAX_NUM_SEARCH_KEYWORDS = 10;
        private const int MAX_SEARCH_ARGS_LENGTH = 256;
        private const string REPORT_TEMPLATES_PATH = "api/v1/templates";

        private readonly IReportServerClientInternal _client;

        internal ReportTemplateService(IReportServerClientInternal client)
        {
            _client = client;
        }

        public async Task<IEnumerable<ReportTemplate>> SearchAsync(string[] keywords, string parentFolder = null)
        {
            // format=json always comes first, so every later argument can start with '&'.
            string queryArgs = "?format=json";
            // A null or empty keyword array adds no query argument.
            if (keywords != null && keywords.Length > 0)
            {
                if (keywords.Length > MAX_NUM_SEARCH_KEYWORDS)
                {
                    throw new ArgumentException("Specifying more than 10 keywords for the template search is not supported.", nameof(keywords));
                }

                const char QUERY_ARGS_KEYWORDS_DELIMITER = ' ';
                // The length limit applies to the joined, unescaped text including the separating
                // spaces. Ten keywords of 25 characters give 250 + 9 = 259 characters, which is
                // over 256 and throws.
                string queryArgsSearch = string.Join(QUERY_ARGS_KEYWORDS_DELIMITER.ToString(), keywords);

                if (queryArgsSearch.Length > MAX_SEARCH_ARGS_LENGTH)
                {
                    throw new ArgumentException("Searching for report templates with a search text length (combined) of more than 256 characters is not supported.", nameof(keywords));
                }

                // Keywords {"sales","north"} with folder "f1" give
                // "?format=json&query=sales%20north&folder=f1".
                queryArgs += "&query=" + Uri.EscapeDataString(queryArgsSearch);
            }

            if (!string.IsNullOrEmpty(parentFolder))
            {
                queryArgs += "&folder=" + Uri.EscapeDataString(parentFolder);
            }

            var response = await _client.CreateRequest(HttpMethod.Get, REPORT_TEMPLATES_PATH + queryArgs)
                .RequireJsonResponse()
                .SendAsync().ConfigureAwait(false);
            await ApiErrorHelper.ThrowForHttpErrorAsync(response);
            // Select is lazy, so each enumeration builds new ReportTemplate objects from the
            // already-read array.
            return (await response.DeserializeTo<ReportTemplateEntry[]>())
                .Select((templateDTO) => new ReportTemplate(_client).InitPropertiesWithDTO(templateDTO));
        }

        public async Task<ReportTemplate> GetByIdAsync(string templateId)
        {
            var response = await _client.CreateRequest(HttpMethod.Get, REPORT_TEMPLATES_PATH + "/" + Uri.EscapeDataString(templateId))
                .RequireJsonResponse()
                .SendAsync().ConfigureAwait(false);
            await ApiErrorHelper.ThrowForHttpErrorAsync(response);

            var newTemplate = new ReportTemplate(_client);
            ReportTemplateEntry templateDTO = await response.DeserializeTo<ReportTemplateEntry>();
            return newTemplate.InitPropertiesWithDTO(templateDTO);
        }

        public async Task<IEnumerable<ReportTemplate>> GetAllAsync()
        {
            // Without keywords or a folder the request is just "?format=json".
            return await SearchAsync(null, null);
        }

        public async Task<IEnumerable<ReportTemplate>> GetRecentlyUsedAsync(int maxResults = -1, int maxDays = -1)
        {
            string queryArgs = "?format=json";
            // -1 means the argument is left out; any other value, including 0, is sent as it is.
            // maxResults 5 with the default maxDays gives "?format=json&maxResults=5".
            if (maxResults != -1)
            {
                queryArgs += "&maxResults=" + maxResults.ToString();
            }

            if (maxDays != -1)
            {
                queryArgs += "&maxDays=" + maxDays.ToString();
            }

            var response = await _client.CreateRequest(HttpMethod.Get, REPORT_TEMPLATES_PATH + "/" + "recentlyused" + queryArgs)
                .RequireJsonResponse()
                .SendAsync().ConfigureAwait(false);
            await ApiErrorHelper.ThrowForHttpErrorAsync(response);
            return (await response.DeserializeTo<ReportTemplateEntry[]>())
                .Select((templateDTO) => new ReportTemplate(_client).InitPropertiesWithDTO(templateDTO));
        }

        public ReportTemplate NewTemplate(ReportProjectType projectType)
        {
            // Nothing is sent yet. Both ids are set to Globals.NULL_GUID, and the template starts
            // in the root folder.
            return new ReportTemplate(_client)
            {
                IsCreatedOnServer = false,
                DefaultExportProfileId = Globals.NULL_GUID,
                Id = Globals.NULL_GUID,
                ProjectType = projectType,
                ParentFolderId = TemplateFolder.RootFolderId
            };
        }

        public async Task<ReportTemplate> UpdateTemplateAsync(ReportTemplate template)
        {
            ReportTemplateEntry templateDTO = new ReportTemplateEntry(template);

            // Sends the full entry with PATCH.
            var response = await _client.CreateRequest(new HttpMethod("PATCH"), REPORT_TEMPLATES_PATH + "/" + Uri.EscapeDataString(template.Id))
                .SetJsonContent(templateDTO)
                .RequireJsonResponse()
                .SendAsync().ConfigureAwait(false);
            await ApiErrorHelper.ThrowForHttpErrorAsync(response);

            // Only ModifiedBy and ModifiedOnUtc are copied from the reply; other returned fields
            // are ignored. ParseExact with "s" needs the form yyyy-MM-ddTHH:mm:ss and throws
            // FormatException otherwise. The same instance is returned.
            ReportTemplateEntry templateEntryUpdated = await response.DeserializeTo<ReportTemplateEntry>();
            template.ModifiedBy = templateEntryUpdated.ModifiedBy;
            template.ModifiedOnUtc = DateTime.ParseExact(templateEntryUpdated.ModifiedOnUtc, "s", CultureInfo.InvariantCulture);
            return template;
        }

        public async Task CreateTemplateAsync(ReportTemplate template)
        {
            ReportTemplateEntry templateDTO = new ReportTemplateEntry(template);
            var response = await _client.CreateRequest(HttpMethod.Post, REPORT_TEMPLATES_PATH)
                .SetJsonContent(templateDTO)
                .RequireJsonResponse()
                .SendAsync().ConfigureAwait(false);
            await ApiErrorHelper.ThrowForHttpErrorAsync(response);

            ReportTemplateEntry templateEntryCreated = await response.DeserializeTo<ReportTemplateEntry>();
            // Unlike an update, a create applies every returned field, then marks the template as
            // existing.
            template.InitPropertiesWithDTO(templateEntryCreated);
            template.IsCreatedOnServer = true;
        }

        public async Task DeleteTemplateAsync(string templateID)
        {
            // The response body is never read, so no JSON is required.
            var response = await _client.CreateRequest(System.Net.Http.HttpMethod.Delete, REPORT_TEMPLATES_PATH + "/" + Uri.EscapeDataString(templateID))
                .SendAsync().ConfigureAwait(false);
            await ApiErrorHelper.ThrowForHttpErrorAsync(response);
        }

        public async Task<IEnumerable<SelectableItem<DataSource>>> GetDataSourcesAsync(string templateId)
        {
            var response = await _client.CreateRequest(HttpMethod.Get, REPORT_TEMPLATES_PATH + "/" + Uri.EscapeDataString(templateId) + "/datasources")
                .RequireJsonResponse()
                .SendAsync().ConfigureAwait(false);
            await ApiErrorHelper.ThrowForHttpErrorAsync(response);

            var entries = await response.DeserializeTo<List<DataSourceService.DataSourceEntry>>();

            // Each entry becomes a DataSource of its own DataSourceType, paired with the entry's
            // IsSelected flag.
            return entries.Select((entry) => new SelectableItem<DataSource>(new DataSource(_client, entry.DataSourceType).InitPropertiesWithDTO(entry), entry.IsSelected));
        }

        public async Task SetDataSourcesAsync(string templateId, IEnumerable<DataSource> dataSources)
        {
            var response = await _client.CreateRequest(HttpMethod.Put, REPORT_TEMPLATES_PATH + "/" + Uri.EscapeDataString(templateId) + "/datasources")
                .SetJsonContent(new List<string>(dataSources.Select((d) => d.Id)))
                .RequireJsonResponse()
                .SendAsync().ConfigureAwait(false);
            await ApiErrorHelper.ThrowForHttpErrorAsync(response);
        }

        /* Nested objects */

        internal sealed class ReportTemplateEntry
        {
            public string Id { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string ExportLink { get; set; }
            public bool HasParameters { get; set; }
            public string CreatedBy { get; set; }
            public string CreatedOnUtc { get; set; }
            public string ModifiedBy { get; set; }
            public string ModifiedOnUtc { get; set; }
            public ReportProjectType ProjectType { get; set; }
            public string DefaultExportProfileId { get; set; }
            public string DataMember { get; set; }
            public TimeSpan MaxCacheTime { get; set; }
            public string ParentFolderId { get; set; }
            public string AdhocType { get; set; }
            public string Language { get; set; }

            public ReportTemplateEntry() { }

            /// <summary>
            /// Dates are written with "s" and the invariant culture, the same format
            /// UpdateTemplateAsync parses, so the text does not depend on the machine's culture.
            /// </summary>
            internal ReportTemplateEntry(ReportTemplate model)
            {
                Id = model.Id;
                Name = model.Name;
                Description = model.Description;
                ExportLink = model.ExportLink;
                HasParameters = model.HasParameters;
                DefaultExportProfileId = model.DefaultExportProfileId;
                CreatedBy = model.CreatedBy;
                CreatedOnUtc = model.CreatedOnUtc.ToString("s", CultureInfo.InvariantCulture);
                ModifiedBy = model.ModifiedBy;
                ModifiedOnUtc = model.ModifiedOnUtc.ToString("s", CultureInfo.InvariantCulture);
                ProjectType = model.ProjectType;
                DataMember = model.DataMember;
                MaxCacheTime = model.MaxCacheTime;
                ParentFolderId = model.ParentFolderId;
                AdhocType = model.AdhocType;
                Language = model.Language;
            }
        }
    }
}
