/*
 * Collects key/value pairs in the order they are added, with repeated keys allowed, and turns them
 * into query text. ToString gives a query string on its own, while AddQueryString appends the
 * pairs to an existing URI. The Add overloads skip null or empty string values but always keep
 * integers. Keys and values are written exactly as stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ralnovex.Driver.Api
{
    public sealed class QueryString : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<KeyValuePair<string, string>> parameters;

        public QueryString()
        {
            parameters = new List<KeyValuePair<string, string>>();
        }

        public QueryString(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            if (parameters == null) throw new ArgumentNullException(nameof(parameters));

            // The pairs are copied into a new list, so later changes to the source sequence do not
            // reach this instance.
            this.parameters = new List<KeyValuePair<string, string>>(parameters);
        }

        public void Add(string key, int value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            // Unlike the string overloads, an integer is always added, zero included.
            parameters.Add(new KeyValuePair<string, string>(key, value.ToString()));
        }

        public void Add(string key, string value)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            // A null or empty value adds nothing, so Add("a", "") leaves no "a=" entry.
            if (string.IsNullOrEmpty(value)) return;
            parameters.Add(new KeyValuePair<string, string>(key, value));
        }

        public void Add(string key, params string[] values)
        {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (values == null || values.Length == 0) return;

            // Each non-empty value becomes its own pair under the same key. For example, Add("id",
            // "1", "", "2") stores id=1 and id=2.
            foreach (var value in values.Where(v => !string.IsNullOrEmpty(v)))
                parameters.Add(new KeyValuePair<string, string>(key, value));
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => parameters.GetEnumerator();

        public override string ToString()
        {
            // An empty collection gives an empty string rather than a lone "?".
            if (parameters.Count == 0) return string.Empty;

            string[] queryStrings = parameters
                .Select(parameter => string.Concat(parameter.Key, "=", parameter.Value)).ToArray();

            string queryString = string.Join("&", queryStrings);

            return $"?{queryString}";
        }

        public string AddQueryString(string uri)
        {
            if (uri == null) throw new ArgumentNullException(nameof(uri));

            var anchorIndex = uri.IndexOf('#');

            string fragment = string.Empty;

            if (anchorIndex != -1)
            {
                fragment = uri.Substring(anchorIndex);
                uri = uri.Substring(0, anchorIndex);
            }

            // Any '?' in the remaining URI counts as an existing query, so the first new pair is
            // joined with '&'.
            bool hasQueryString = uri.IndexOf('?') != -1;

            var sb = new StringBuilder();
            sb.Append(uri);

            foreach (var parameter in parameters)
            {
                // Only pairs passed to the enumerable constructor can hold null here. ToString
                // does not skip them and writes "key=".
                if (parameter.Value == null) continue;

                sb.Append(hasQueryString
                    ? '&'
                    : '?');
                sb.Append(parameter.Key);
                sb.Append('=');
                sb.Append(parameter.Value);
                hasQueryString = true;
            }

            sb.Append(fragment);

            return sb.ToString();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
