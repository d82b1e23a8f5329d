/*
 * A function type returning a DateTimeOffset, so callers can inject the clock.
 */
using System;

namespace Ralnovex.Common.Utils
{
    public delegate DateTimeOffset GetDateTimeOffsetUtcNow();
}
