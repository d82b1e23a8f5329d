/*
 * Running byte volume for one key, with its first-recorded time.
 */
using System;

namespace Ralnovex.Agent.Modules.NetFlow.AppVis
{
    internal sealed class Aggregate
    {
        public DateTime Timestamp { get; set; }
        public long Volume { get; set; }
    }
}
