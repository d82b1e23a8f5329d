using System;
using System.Collections.Generic;
using System.Linq;
using Ralnovex.Driver.Samples;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    /// <summary>
    /// Defines WatchTypes to exclude a default LineAvailability
    /// Ex: [ExcludesLineAvailability(WatchType.Lte, WatchType.ThreeG)] - controller will not create LineAvailability for LTE & 3G WatchTypes
    /// Ex: [ExcludesLineAvailability()] - controller will always create LineAvailability for any WatchType
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    [MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
    public sealed class ExcludesLineAvailabilityAttribute : Attribute
    {
        /// <summary>
        /// An empty list means every WatchType still gets a default LineAvailability.
        /// </summary>
        private readonly List<WatchType> excludedWatchTypes;

        public ExcludesLineAvailabilityAttribute()
        {
            excludedWatchTypes = new List<WatchType>();            
        }

        public ExcludesLineAvailabilityAttribute(params WatchType[] watchTypes)
        {
            // A null array becomes an empty list, so no WatchType is excluded.
            excludedWatchTypes = new List<WatchType>(watchTypes ?? new WatchType[] { });
        }

        /// <summary>
        /// Returns true only if the type, or a base type, lists watchType. A missing attribute
        /// gives false.
        /// </summary>
        public static bool IsExcluded(Type type, WatchType watchType)
        {
            var attribute = Attribute.GetCustomAttribute(type, typeof(ExcludesLineAvailabilityAttribute), true) as ExcludesLineAvailabilityAttribute;

            return attribute?.excludedWatchTypes?.Contains(watchType) == true;
        }
    }
}
