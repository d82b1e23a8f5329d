using System;
using System.Collections.Generic;
using System.Linq;
using Ralnovex.Driver.Samples;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    /// <summary>
    /// Defines WatchTypes to exclude a default TrafficLoad
    /// Ex: [ExcludesTrafficLoad(WatchType.Lte, WatchType.ThreeG)] - controller will not create TrafficLoad for LTE & 3G WatchTypes
    /// Ex: [ExcludesTrafficLoad()] - controller will always create TrafficLoad for any WatchType
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    [MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
    public sealed class ExcludesTrafficLoadAttribute : Attribute
    {
        /// <summary>
        /// An empty list means TrafficLoad is created for every WatchType.
        /// </summary>
        private readonly List<WatchType> excludedWatchTypes;

        public ExcludesTrafficLoadAttribute()
        {
            excludedWatchTypes = new List<WatchType>();
        }

        public ExcludesTrafficLoadAttribute(params WatchType[] watchTypes)
        {
            // A null array turns into an empty list, so nothing is excluded.
            excludedWatchTypes = new List<WatchType>(watchTypes ?? new WatchType[] { });
        }

        /// <summary>
        /// The attribute lookup follows inheritance. Returns false without the attribute or without
        /// watchType in its list.
        /// </summary>
        public static bool IsExcluded(Type type, WatchType watchType)
        {
            var attribute = Attribute.GetCustomAttribute(type, typeof(ExcludesTrafficLoadAttribute), true) as ExcludesTrafficLoadAttribute;

            return attribute?.excludedWatchTypes?.Contains(watchType) == true;
        }
    }
}
