/*
 * Returns the DateTimeOffset passed to the constructor on every read of UtcNow, which gives a
 * frozen clock for IDateTimeOffsetFactory users.
 */
using System;

namespace Ralnovex.Common.Utils.Adapters
{
    public sealed class ConstantDateTimeOffsetFactory : IDateTimeOffsetFactory
    {

        public ConstantDateTimeOffsetFactory(DateTimeOffset utcNow)
        {
            UtcNow = utcNow;
        }

        public DateTimeOffset UtcNow { get; }
    }
}
