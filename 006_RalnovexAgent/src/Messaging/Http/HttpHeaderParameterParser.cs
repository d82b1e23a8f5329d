/*
 * Converts between a dictionary of HTTP auth parameters and the comma-separated name="value" text
 * used in HGA headers.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ralnovex.Agent.Messaging.Http
{
    /// <summary>
    /// Class to parse HTTP parameter strings
    /// </summary>
    public static class HttpHeaderParameterParser
    {
        private static readonly char[] ListSeparatorChars = new[] { ',' };
        private static readonly char[] NameValuePairSeparatorChars = new[] { '=' };
        private const string ListSeparatorString = ", ";
        private const char NameValuePairSeparatorSeparatorChar = '=';

        public static bool TryParseParameterString(string parameter, out IDictionary<string, string> values)
        {
            if (string.IsNullOrEmpty(parameter))
            {
                values = null;
                return false;
            }

            // Keys are ordinal, so messageId and MessageId are different names.
            values = new Dictionary<string, string>(StringComparer.Ordinal);

            try
            {
                string[] pairs = parameter.Split(ListSeparatorChars);
                foreach (string pair in pairs)
                {
                    // Splitting at the first '=' only keeps any '=' inside a value, such as base64
                    // padding.
                    string[] items = pair.Split(NameValuePairSeparatorChars, 2);

                    // A segment without '=', including an empty one left by a trailing comma,
                    // fails the whole parse.
                    if (items.Length != 2)
                    {
                        values = null;
                        return false;
                    }

                    // All outer quotes are stripped from each side. A repeated name makes Add
                    // throw, which the catch below turns into false.
                    values.Add(items[0].Trim(), items[1].Trim().Trim('\"'));
                }
            }
            catch (Exception)
            {
                values = null;
                return false;
            }

            return true;
        }

        public static string GetParameterString(IEnumerable<KeyValuePair<string, string>> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException(paramName: nameof(values));
            }

            using (var enumerator = values.GetEnumerator())
            {
                if (!enumerator.MoveNext())
                {
                    // No pairs gives an empty string, which TryParseParameterString would then
                    // reject.
                    return string.Empty;
                }

                var builder = new StringBuilder(256);

                var pair = enumerator.Current;
                // Values are quoted as they are, so only values without commas or edge quotes come
                // back unchanged when parsed.
                builder.Append(pair.Key).Append('=').Append('\"').Append(pair.Value).Append('\"');

                while (enumerator.MoveNext())
                {
                    pair = enumerator.Current;
                    builder.Append(ListSeparatorString).Append(pair.Key).Append('=').Append('\"').Append(pair.Value).Append('\"');
                }

                return builder.ToString();
            }
        }
    }
}
