/*
 * Supplies the current UTC time as a DateTimeOffset through an injectable interface.
 */
using System;

namespace Ralnovex.Common.Utils.Adapters
{
    public interface IDateTimeOffsetFactory
    {
        DateTimeOffset UtcNow { get; }
    }
}
