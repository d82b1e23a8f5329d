/*
 * Credential that yields an HTTP Authorization header value for API requests.
 */
using System.Net.Http.Headers;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1
{
    public interface IApiCredential
    {
        AuthenticationHeaderValue GetAuthenticationHeader();
    }
}
