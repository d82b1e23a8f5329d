/*
 * Class attribute listing the WatchTypes a graph supports. IsSupported looks for the attribute on
 * a type or its base classes. It returns true only when the attribute is present and its list
 * contains the given watch type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralnovex.Driver.Samples;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    /// <summary>
    /// Defines WatchTypes supported by a graph
    /// Ex: [SupportsPerformanceAgentGraph(WatchType.Lte, WatchType.ThreeG)]
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    [MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
    public sealed class SupportsPerformanceAgentGraphAttribute : Attribute
    {
        private readonly List<WatchType> supportedWatchTypes;

        public SupportsPerformanceAgentGraphAttribute(params WatchType[] watchTypes)
        {
            // A null params array becomes an empty list, so the attribute then supports nothing.
            supportedWatchTypes = new List<WatchType>(watchTypes ?? new WatchType[] { });
        }

        public static bool IsSupported(Type type, WatchType watchType)
        {
            var attribute = Attribute.GetCustomAttribute(type, typeof(SupportsPerformanceAgentGraphAttribute), true) as SupportsPerformanceAgentGraphAttribute;

            // A type without the attribute gives false.
            return attribute?.supportedWatchTypes?.Contains(watchType) == true;
        }
    }
}
