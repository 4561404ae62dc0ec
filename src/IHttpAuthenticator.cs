using System.Net.Http;

namespace evrilix.ReportServer.ClientApi
{
    /// <summary>
    /// The IHttpAuthenticator interface.
    /// </summary>
    public interface IHttpAuthenticator
    {
        /// <summary>
        /// Applies to HTTP handler.
        /// </summary>
        /// <param name="handler">The handler.</param>
        void ApplyToHttpHandler(HttpClientHandler handler);
        /// <summary>
        /// Applies to request.
        /// </summary>
        /// <param name="request">The request.</param>
        void ApplyToRequest(HttpRequestMessage request);
    }
}
