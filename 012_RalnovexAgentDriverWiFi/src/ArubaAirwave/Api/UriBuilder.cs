/*
 * Builds the controller's HTTPS base address from host and port, plus two relative request paths,
 * LOGIN and ap_list.xml, that carry no host.
 */
using System;

namespace Ralnovex.Agent.Driver.WiFi.ArubaAirwave.Api
{
    internal sealed class UriBuilder
    {
        public Uri AuthenticateUri()
        {
            return new Uri("LOGIN", UriKind.Relative);
        }

        public Uri BaseUri(string hostname, int port)
        {
            return new Uri($"https://{hostname}:{port}/");
        }

        public Uri ListUri()
        {
            return new Uri("ap_list.xml", UriKind.Relative);
        }
    }
}
