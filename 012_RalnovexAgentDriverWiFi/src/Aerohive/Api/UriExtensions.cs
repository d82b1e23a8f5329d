/*
 * Returns a new URI with one query parameter set, replacing any existing values for that key, by
 * parsing, updating and re-serializing the query.
 */
using System;
using System.Web;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive.Api
{
    internal static class UriExtensions
    {
        public static Uri SetQueryParameter(this Uri uri, string parameter, string value)
        {
            var uriBuilder = new UriBuilder(uri);
            var nameValueCollection = HttpUtility.ParseQueryString(uriBuilder.Query);
            nameValueCollection[parameter] = value;
            uriBuilder.Query = nameValueCollection.ToString();
            return uriBuilder.Uri;
        }
    }
}
