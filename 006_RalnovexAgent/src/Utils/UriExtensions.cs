using System;


namespace Ralnovex.Agent.Utils
{
    public static class UriExtensions
    {
        /// <summary>
        /// Returns "true" if the URI scheme is HTTP or HTTPS.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="uri"/> is null.</exception>
        public static bool IsSchemeHttpOrHttps(this Uri uri)
        {
            // Checking IsAbsoluteUri first is required, because reading Scheme on a relative Uri
            // throws InvalidOperationException. Relative URIs return false.
            if (uri == null)
                throw new ArgumentNullException("uri");

            return uri.IsAbsoluteUri && (StringComparer.OrdinalIgnoreCase.Equals(uri.Scheme, Uri.UriSchemeHttp) || StringComparer.OrdinalIgnoreCase.Equals(uri.Scheme, Uri.UriSchemeHttps));
        }


        /// <summary>
        /// Returns "true" if the URI scheme is HTTP.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="uri"/> is null.</exception>
        public static bool IsSchemeHttp(this Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");

            return uri.IsAbsoluteUri && StringComparer.OrdinalIgnoreCase.Equals(uri.Scheme, Uri.UriSchemeHttp);
        }


        /// <summary>
        /// Returns "true" if the URI scheme is HTTPS.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="uri"/> is null.</exception>
        public static bool IsSchemeHttps(this Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException("uri");
            
            return uri.IsAbsoluteUri && StringComparer.OrdinalIgnoreCase.Equals(uri.Scheme, Uri.UriSchemeHttps);
        }
    }
}
