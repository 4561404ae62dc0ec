/*
 * Turns a failed HTTP response into an exception. 401, 403, 404 and 410 each get their own
 * exception type. Any other failing status becomes an HttpRequestException whose message carries
 * the status code, the reason phrase and the response body. A 401 gives
 * InvalidCredentialException, which is how ConnectAsync reports refused credentials.
 */
using System.Net;
using System.Net.Http;
using System.Security.Authentication;
using System.Threading.Tasks;

namespace evrilix.ReportServer.ClientApi
{
    /// <summary>
    /// Turns the server's error status codes into the exceptions the services document.
    /// </summary>
    internal static class ApiErrorHelper
    {
        internal static async Task ThrowForHttpErrorAsync(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
                return;

            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    throw new InvalidCredentialException("The server refused the credentials.");
                case HttpStatusCode.Forbidden:
                    throw new ReportServerUnauthorizedException();
                case HttpStatusCode.NotFound:
                    throw new ReportServerNotFoundException();
                case HttpStatusCode.Gone:
                    throw new SessionExpiredException();
            }

            // This is reached only for statuses the switch does not name, such as 500 or 409, so
            // the server's explanation in the body ends up in the message.
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            throw new HttpRequestException($"The server answered {(int)response.StatusCode} {response.ReasonPhrase}: {body}");
        }
    }
}
