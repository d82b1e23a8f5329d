/*
 * Checks that an ID is not null or blank and is at most 100 characters long; for example, a
 * 101-character ID throws ArgumentException.
 */
using System;

namespace Ralnovex.Driver
{
    internal static class Validate
    {
        public const int MaxIdLength =100;

        public const int MinIdLength = 1;

        public static void Id(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
                throw new ArgumentException("Cannot be null or empty.", nameof(id));
            if (id.Length < 1 || id.Length > MaxIdLength)
                throw new ArgumentException(string.Format("ID must be between {0}-{1} characters", MinIdLength, MaxIdLength), nameof(id));
        }
    }
}
