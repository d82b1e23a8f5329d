namespace Ralnovex.Common.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Class to handle parsing of CSV just the kind I need, lines separated with
    /// commas. Nested commas can be delimited with quotes.
    /// </summary>
    [Obsolete("It is assumed that this implementation is not used and can be removed at a later date. CSV parsing can't be per 'line' because each 'line' may contain line breaks.")]
    public static class CsvParser
    {
        /// <summary>
        /// Passed a delimited String it returns an array of strings while
        /// honoring double quotes delimter for string values that contain
        /// the delimter
        /// </summary>
        /// <param name="oneLine">single Csv line of text</param>
        /// <returns>array of string value items</returns>
        public static string[] ParseLine(string oneLine)
        {
            const char delimiter = ','; // Comma delimited

            List<string> tokens = new List<string>();    // holds our tokens array 
            bool inString = false;     // determines if we're inside a string set
            int start = 0;
            // Input is trimmed first; a null line throws here.
            oneLine = oneLine.Trim();
            string currentToken;

            for (int i = 0; i < oneLine.Length; i++)
            {
                // A comma is a separator only when outside quotes. Every quote toggles the state,
                // so doubled quotes cancel each other.
                if (oneLine[i] == delimiter && !inString)
                {
                    currentToken = oneLine.Substring(start, i - start).Trim();
                    currentToken = StripQuotes(currentToken);
                    tokens.Add(currentToken);

                    start = i + 1;
                }
                else if (oneLine[i] == '"')
                {
                    inString = !inString;
                }
            }

            // The final field is always added, so an empty line yields one empty token, not zero
            // tokens.
            currentToken = oneLine.Substring(start, (oneLine.Length) - start).Trim();
            currentToken = StripQuotes(currentToken);
            tokens.Add(currentToken);
            return tokens.ToArray();
        }

        /// <summary>
        /// Strips quotes out of "double quoted" value strings
        /// </summary>
        /// <param name="item">value string</param>
        /// <returns>string without starting and ending quotes</returns>
        private static string StripQuotes(string item)
        {
            // Only one outer pair of quotes is removed, and any inner quotes are kept.
            if (item.Length >= 2 && item[0] == '"' && item[item.Length - 1] == '"')
            {
                item = item.Substring(1, item.Length - 2);
            }

            return item;
        }
    }
}
