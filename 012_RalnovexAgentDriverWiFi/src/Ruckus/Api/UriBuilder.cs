/*
 * Builds the absolute base address of a controller's public REST API. It also builds relative
 * addresses for login, client queries, access-point queries and logout. The relative ones resolve
 * under the base because the base ends with a slash.
 */
using System;

namespace Ralnovex.Agent.Driver.WiFi.Ruckus.Api
{
    internal sealed class UriBuilder
    {
        public Uri AuthenticateUri()
        {
            return new Uri($"serviceTicket", UriKind.Relative);
        }

        public Uri BaseUri(string hostname, string version)
        {
            string baseUri = $"https://{hostname}:8443/wsg/api/public/{version}/";
            return new Uri(baseUri);
        }

        public Uri ClientsUri(string serviceTicket)
        {
            var uri = new Uri($"query/client?serviceTicket={serviceTicket}", UriKind.Relative);
            return uri;
        }

        public Uri DevicesUri(string serviceTicket)
        {
            var uri = new Uri($"query/ap?serviceTicket={serviceTicket}", UriKind.Relative);
            return uri;
        }

        public Uri LogoutUri(string serviceTicket)
        {
            var uri = new Uri($"serviceTicket?serviceTicket={serviceTicket}", UriKind.Relative);
            return uri;
        }
    }
}
