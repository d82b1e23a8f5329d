/*
 * Creates delegates that read the current UTC clock each time they are invoked, not when they are
 * created.
 */
using System;

namespace Ralnovex.Common.Utils
{
    public static class DateTimeDelegateFactory
    {
        public static GetDateTimeUtcNow CreateGetDateTimeUtcNow()
        {
            return () => DateTime.UtcNow;
        }

        public static GetDateTimeOffsetUtcNow CreateGetDateTimeOffsetUtcNow()
        {
            return () => DateTimeOffset.UtcNow;
        }
    }
}
