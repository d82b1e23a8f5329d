/*
 * Appends a string one character at a time and skips each character that the excluded array
 * contains.
 */
using System.Text;

namespace Ralnovex.Common.Utils.Extensions
{
    public static class StringBuilderExtensions
    {
        /// <summary>
        /// Appends value without any of the excluded characters.
        /// </summary>
        public static StringBuilder AppendExcept(this StringBuilder builder, string value, char[] excluded)
        {
            // A null value appends nothing, but the builder is still returned so calls can be
            // chained.
            if (value == null)
            {
                return builder;
            }

            foreach (var c in value)
            {
                // For example, value "a-b" with excluded {'-'} appends "ab".
                if (System.Array.IndexOf(excluded, c) < 0)
                {
                    builder.Append(c);
                }
            }

            return builder;
        }
    }
}
