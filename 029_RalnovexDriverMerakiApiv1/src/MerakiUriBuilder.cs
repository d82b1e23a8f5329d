using System;

namespace Ralnovex.Driver.Meraki.Api.v1
{
    /// <summary>
    /// Builds the request URIs of the Dashboard API v1 from its base URI.
    /// </summary>
    public sealed class MerakiUriBuilder
    {
        public const string DefaultBaseUri = "https://api.meraki.com/api/v1";

        public MerakiUriBuilder() : this(DefaultBaseUri)
        {
        }

        public MerakiUriBuilder(string baseUri)
        {
            BaseUri = (baseUri ?? throw new ArgumentNullException(nameof(baseUri))).TrimEnd('/');
        }

        public string BaseUri { get; }

        /// <summary>
        /// The base URI followed by the path, with its arguments escaped, and the query string
        /// ("?a=1&amp;b=2" or empty).
        /// </summary>
        public Uri Build(string pathFormat, string query, params string[] arguments)
        {
            var path = string.Format(pathFormat, Array.ConvertAll(arguments, Uri.EscapeDataString));
            return new Uri($"{BaseUri}/{path}{query}");
        }
    }
}
