/*
 * Parses a date and time with DateTime.TryParse under the current culture. Null, empty or
 * unparseable text returns null instead of throwing.
 */
using System;

namespace Ralnovex.Common.Utils.Parser
{
    public static class NullableDateTimeParser
    {
        public static DateTime? ParseOrDefault(string value)
        {
            DateTime parsedDateTime;
            if (!DateTime.TryParse(value, out parsedDateTime))
            {
                return null;
            }

            return parsedDateTime;
        }
    }
}
