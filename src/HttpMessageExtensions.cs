/*
 * Lets services build and send a request in one chain. CreateRequest stores the owning
 * ReportServerClient in the request's Properties under CLIENT_PROPERTY, and these helpers read it
 * back to reach the client's HttpClient and JSON settings. A cancellation token travels the same
 * way in the property bag until SendAsync takes it out. A request not made by CreateRequest has no
 * client entry, so the lookup in GetClient throws for SetJsonContent, SendAsync and DeserializeTo.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace evrilix.ReportServer.ClientApi
{
    /// <summary>
    /// Fluent helpers for the requests built by <see cref="IReportServerClientInternal.CreateRequest"/>.
    /// The request carries its client, which sends it and supplies the shared JSON settings.
    /// </summary>
    internal static class HttpMessageExtensions
    {
        internal const string CLIENT_PROPERTY = "evrilix.ReportServer.ClientApi.Client";
        private const string CANCELLATION_TOKEN_PROPERTY = "evrilix.ReportServer.ClientApi.CancellationToken";

        private static ReportServerClient GetClient(HttpRequestMessage request)
        {
            return (ReportServerClient)request.Properties[CLIENT_PROPERTY];
        }

        public static HttpRequestMessage RequireJsonResponse(this HttpRequestMessage request)
        {
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return request;
        }

        /// <summary>
        /// A string is taken as JSON that is already serialized; any other object is serialized.
        /// </summary>
        public static HttpRequestMessage SetJsonContent(this HttpRequestMessage request, object content)
        {
            // A string is sent as it is, so "[1]" goes out as [1] rather than as the quoted string
            // "\"[1]\"". Null content is not a string, so it is serialized and goes out as null.
            string json = content as string ?? JsonConvert.SerializeObject(content, ((IReportServerClientInternal)GetClient(request)).DefaultJsonSerializerSettings);
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            return request;
        }

        public static HttpRequestMessage SetCancellationToken(this HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Properties[CANCELLATION_TOKEN_PROPERTY] = cancellationToken;
            return request;
        }

        public static Task<HttpResponseMessage> SendAsync(this HttpRequestMessage request)
        {
            // If no token was set, CancellationToken.None is used, so the send cannot be
            // cancelled.
            var cancellationToken = request.Properties.TryGetValue(CANCELLATION_TOKEN_PROPERTY, out object token) ? (CancellationToken)token : CancellationToken.None;
            return GetClient(request).HttpClient.SendAsync(request, cancellationToken);
        }

        public static async Task<T> DeserializeTo<T>(this HttpResponseMessage response)
        {
            string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // The client is found through the response's RequestMessage, so the response must come
            // from SendAsync on a request built by CreateRequest.
            return JsonConvert.DeserializeObject<T>(json, ((IReportServerClientInternal)GetClient(response.RequestMessage)).DefaultJsonSerializerSettings);
        }
    }
}
