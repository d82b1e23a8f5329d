using System;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api
{
    /// <summary>
    /// The UniFi API Path Builder provides the URI to hit different endpoints.
    /// </summary>
    /// <remarks>
    /// The URI that are generated here are mostly endpoints related to Self-Hosted UniFi infrastructures. This may not
    /// work for UniFi Cloud as their needs different endpoints and possible attributes. These endpoint should be
    /// tested with both a Self-Hosted and Cloud UniFi WiFi Controllers.
    /// </remarks>
    internal sealed class UriBuilder
    {
        /// <summary>
        /// Provides the API path to authenticate against.
        /// </summary>
        /// <returns>The API path to authenticate against.</returns>
        public Uri AuthenticateUri()
        {
            // Relative paths have no leading slash, so they resolve under the "/api/" base. A
            // leading slash would replace the base path.
            return new Uri(uriString: "login", uriKind: UriKind.Relative);
        }

        /// <summary>
        /// Provides the base URI used to build an URI for the if required.
        /// </summary>
        /// <param name="hostname">The hostname.</param>
        /// <param name="port">The port.</param>
        /// <returns>The base URI.</returns>
        public Uri BaseUri(string hostname, int port)
        {
            return new Uri($"https://{hostname}:{port}/api/");
        }

        /// <summary>
        /// API Endpoint to collect all Client within the specified site name.
        /// </summary>
        /// <param name="siteName">The name of the site.</param>
        /// <returns>The API path for the clients.</returns>
        public Uri ClientsUri(string siteName)
        {
            // The site name is inserted without escaping, so it must already be safe to use in a
            // path segment.
            return new Uri($"s/{siteName}/stat/sta", UriKind.Relative);
        }

        /// <summary>
        /// API Endpoint to collect all devices within the specified site name.
        /// </summary>
        /// <param name="siteName">The name of the site.</param>
        /// <returns>The URI for the Devices (Access Points).</returns>
        public Uri DevicesUri(string siteName)
        {
            return new Uri($"s/{siteName}/stat/device", UriKind.Relative);
        }

        /// <summary>
        /// Provides the URI to list the sites.
        /// </summary>
        /// <returns>The URI to list the sites.</returns>
        public Uri SitesUri()
        {
            return new Uri(uriString: "self/sites", uriKind: UriKind.Relative);
        }

        /// <summary>
        /// API Endpoint to terminate the current session.
        /// </summary>
        /// <returns>The URI to terminate the current session.</returns>
        public Uri LogoutUri()
        {
            return new Uri(uriString: "logout", uriKind: UriKind.Relative);
        }
    }
}
