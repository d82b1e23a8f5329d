/*
 * Supplies the current UTC time as a DateTime through an injectable interface.
 */
using System;

namespace Ralnovex.Common.Utils.Adapters
{
    public interface IDateTimeFactory
    {
        DateTime UtcNow { get; }
    }
}
