/*
 * Holds one status reading: an index, an enabled flag and a last update time, all fixed by the
 * constructor because the setters are private.
 */
using System;

namespace Ralnovex.Agent.Modules.TechTest.Queries
{
    internal sealed class NbarStatus
    {
        public NbarStatus(int index, bool enabled, TimeSpan lastUpdateTime)
        {
            Index = index;
            Enabled = enabled;
            LastUpdateTime = lastUpdateTime;
        }

        public int Index { get; private set; }
        public bool Enabled { get; private set; }
        public TimeSpan LastUpdateTime { get; private set; }
    }
}
