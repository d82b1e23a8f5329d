using System.Collections.Generic;
using Ralnovex.Agent.Modules.Poller.Contracts;

namespace Ralnovex.Agent.Modules.Poller.Handlers.Lifetime
{
    /// <summary>
    /// Compares poller configurations.
    /// </summary>
    internal sealed class PollerConfigurationEqualityComparer : IEqualityComparer<PollerConfiguration>
    {
        /// <summary>
        /// Determines whether the specified objects are equal.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns><c>true</c> if the specified objects are equal; otherwise, <c>false</c>.</returns>
        public bool Equals(PollerConfiguration x, PollerConfiguration y)
        {
            if (x == null && y == null)
                return true;
            if (x == null || y == null)
                return false;
            // Only the name decides equality, so configurations with different settings still
            // compare equal. The comparison is ordinal and case-sensitive.
            return string.Equals(x.Name, y.Name);
        }

        /// <summary>
        /// Gets a hash code for the specified object.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> for which a hash code is to be returned.</param>
        /// <returns>A hash code for the specified object.</returns>
        public int GetHashCode(PollerConfiguration obj)
        {
            // A null name hashes to 0, matching Equals, which treats two null names as equal.
            return obj.Name?.GetHashCode() ?? 0;
        }
    }
}
