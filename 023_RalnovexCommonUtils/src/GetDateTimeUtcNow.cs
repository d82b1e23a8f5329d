/*
 * A function type returning a DateTime, so callers can inject the clock.
 */
using System;

namespace Ralnovex.Common.Utils
{
    public delegate DateTime GetDateTimeUtcNow();
}
