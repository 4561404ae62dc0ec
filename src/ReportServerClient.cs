/*
 * Holds one connection to the report server. The private constructor builds a single HttpClient,
 * lets the authenticator configure its handler, and creates one instance of each service, passing
 * itself so all services share that HttpClient, the JSON settings and the authenticator.
 * ConnectAsync is the only way to get an instance, and it asks the server for the user's rights
 * before returning, so a refused login shows up there rather than at the first service call. The
 * public interface exposes the services through their public interfaces. The explicitly
 * implemented internal interface gives the library the internal service views, the serializer
 * settings and request creation.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using evrilix.ReportServer.ClientApi.Services;
using Newtonsoft.Json;

namespace evrilix.ReportServer.ClientApi
{
    /// <summary>
    /// Connection to a report server. Create it with <see cref="ConnectAsync"/>; every service
    /// sends its requests through the one HTTP client made here.
    /// </summary>
    public class ReportServerClient : IReportServerClient, IReportServerClientInternal
    {
        private readonly IHttpAuthenticator _authenticator;
        private readonly ReportTemplateService _reportTemplates;
        private readonly UserGroupService _userGroups;
        private readonly DataSourceService _dataSources;
        private readonly ReportTaskService _reportTasks;
        private readonly ExportService _exporter;
        private readonly ManagementService _management;
        private readonly ExportProfileService _exportProfiles;
        private readonly RepositoryService _repository;
        // Replace, so that populating an object from the server's answer replaces its lists
        // (e.g. a webhook action's headers) instead of appending to them.
        private readonly JsonSerializerSettings _jsonSerializerSettings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
        /// <summary>
        /// Filled once by ConnectAsync from api/v1/userrights and only read afterwards, so rights
        /// changed later on the server are not seen by HasPermissionTo.
        /// </summary>
        private HashSet<UserRights> _userRights = new HashSet<UserRights>();

        internal HttpClient HttpClient { get; }

        private ReportServerClient(Uri serverUri, IHttpAuthenticator authenticator)
        {
            _authenticator = authenticator;

            var handler = new HttpClientHandler();
            // The authenticator gets the handler before any request is sent; its per-request part
            // runs later, in CreateRequest.
            authenticator.ApplyToHttpHandler(handler);
            HttpClient = new HttpClient(handler) { BaseAddress = serverUri };

            _reportTemplates = new ReportTemplateService(this);
            _userGroups = new UserGroupService(this);
            _dataSources = new DataSourceService(this);
            _reportTasks = new ReportTaskService(this);
            _exporter = new ExportService(this);
            _management = new ManagementService(this);
            _exportProfiles = new ExportProfileService(this);
            _repository = new RepositoryService(this);
        }

        /// <summary>
        /// Connects to the server and reads the rights of the authenticated user.
        /// </summary>
        /// <param name="serverUri">Base address of the server, e.g. http://host:5080/</param>
        /// <param name="authenticator">Applies the user's credentials to the connection and to every request.</param>
        /// <exception cref="System.Security.Authentication.InvalidCredentialException">The server refused the credentials.</exception>
        public static async Task<ReportServerClient> ConnectAsync(Uri serverUri, IHttpAuthenticator authenticator)
        {
            var client = new ReportServerClient(serverUri, authenticator);

            using (var response = await ((IReportServerClientInternal)client).CreateRequest(HttpMethod.Get, "api/v1/userrights")
                .RequireJsonResponse()
                .SendAsync().ConfigureAwait(false))
            {
                // A 401 here becomes the InvalidCredentialException that ConnectAsync documents;
                // other error statuses raise their own exceptions before any rights are read.
                await ApiErrorHelper.ThrowForHttpErrorAsync(response).ConfigureAwait(false);
                // Duplicate rights in the answer collapse into one entry in the set.
                client._userRights = new HashSet<UserRights>(await response.DeserializeTo<List<UserRights>>().ConfigureAwait(false));
            }

            return client;
        }

        /// <inheritdoc/>
        public IReportTemplateService ReportTemplates => _reportTemplates;
        /// <inheritdoc/>
        public IReportTaskService ReportTasks => _reportTasks;
        /// <inheritdoc/>
        public IExportService Exporter => _exporter;
        /// <inheritdoc/>
        public IManagementService Management => _management;
        /// <inheritdoc/>
        public IDataSourceService DataSources => _dataSources;
        /// <inheritdoc/>
        public IExportProfileService ExportProfiles => _exportProfiles;

        /// <inheritdoc/>
        public bool HasPermissionTo(UserRights right)
        {
            // Checks only the rights read at connect time and sends no request.
            return _userRights.Contains(right);
        }

        IReportTemplateServiceInternal IReportServerClientInternal.ReportTemplates => _reportTemplates;
        IUserGroupServiceInternal IReportServerClientInternal.UserGroups => _userGroups;
        IDataSourceServiceInternal IReportServerClientInternal.DataSources => _dataSources;
        IReportTaskServiceInternal IReportServerClientInternal.ReportTasks => _reportTasks;
        IExportServiceInternal IReportServerClientInternal.Exporter => _exporter;
        IManagementServiceInternal IReportServerClientInternal.Management => _management;
        IExportProfileServiceInternal IReportServerClientInternal.ExportProfiles => _exportProfiles;
        IRepositoryServiceInternal IReportServerClientInternal.Repository => _repository;
        JsonSerializerSettings IReportServerClientInternal.DefaultJsonSerializerSettings => _jsonSerializerSettings;

        HttpRequestMessage IReportServerClientInternal.CreateRequest(HttpMethod method, string relativeUri, string query)
        {
            // A null query gives the bare path. Otherwise the query is appended after '?' exactly
            // as given, with no encoding, so ("api/v1/messages", "type=X") gives
            // api/v1/messages?type=X.
            var request = new HttpRequestMessage(method, query == null ? relativeUri : relativeUri + "?" + query);
            // Credentials are applied per request, so every request built here carries them.
            _authenticator.ApplyToRequest(request);
            // Stored so that the HttpMessageExtensions helpers can find this client from the
            // request alone.
            request.Properties[HttpMessageExtensions.CLIENT_PROPERTY] = this;
            return request;
        }
    }
}
