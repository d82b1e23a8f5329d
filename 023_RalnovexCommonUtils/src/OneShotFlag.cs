/*
 * Atomic one-time latch: only the first TrySet call flips the state and returns true, and every
 * later call returns false.
 */
using System.Threading;

namespace Ralnovex.Common.Utils
{
    public sealed class OneShotFlag
    {
        private const int Set = 1;
        private const int NotSet = 0;
        private long state;
        
        public bool TrySet()
        {
            return Interlocked.CompareExchange(ref state, Set, NotSet) == NotSet;
        }
    }
}
