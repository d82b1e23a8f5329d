/*
 * Returns the live DateTimeOffset.UtcNow on each read, with no caching.
 */
using System;

namespace Ralnovex.Common.Utils.Adapters
{
    public sealed class DateTimeOffsetFactory : IDateTimeOffsetFactory
    {
        public DateTimeOffset UtcNow => DateTimeOffset.UtcNow;
    }
}
