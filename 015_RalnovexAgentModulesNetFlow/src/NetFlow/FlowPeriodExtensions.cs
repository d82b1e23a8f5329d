/*
 * Maps a FlowPeriod to its duration: Minutes is ten minutes, Hour is one hour, and any other value
 * throws ArgumentOutOfRangeException.
 */
using System;

namespace Ralnovex.Agent.Modules.NetFlow.NetFlow
{
    internal static class FlowPeriodExtensions
    {
        public static TimeSpan ToTimeSpan(this FlowPeriod period)
        {
            switch (period)
            {
                case FlowPeriod.Minutes:
                    return TimeSpan.FromMinutes(10);
                case FlowPeriod.Hour:
                    return TimeSpan.FromHours(1);
                default:
                    throw new ArgumentOutOfRangeException(nameof(period), period, null);
            }
        }
    }
}
