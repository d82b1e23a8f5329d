/*
 * Exposes a read-only Location.
 */
using JetBrains.Annotations;

namespace Ralnovex.Driver
{
    public interface ILocatable
    {
        Location Location { get; }
    }
}
