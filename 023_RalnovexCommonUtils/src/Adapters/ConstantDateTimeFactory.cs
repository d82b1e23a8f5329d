/*
 * Returns one fixed UTC time, given at construction, every time UtcNow is read, so code that takes
 * an IDateTimeFactory sees a clock that never moves.
 */
using System;

namespace Ralnovex.Common.Utils.Adapters
{
    public sealed class ConstantDateTimeFactory : IDateTimeFactory
    {
        private readonly DateTime _utcNow;

        public ConstantDateTimeFactory(DateTime utcNow)
        {
            _utcNow = utcNow;
        }

        public DateTime UtcNow => _utcNow;
    }
}
