using System;
using System.Collections.Generic;
using System.Linq;
using Ralnovex.Driver.Samples;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    /// <summary>
    /// Defines WatchTypes to exclude a default JitterThreshold
    /// Ex: [ExcludesJitterThreshold(WatchType.Lte, WatchType.ThreeG)] - controller will not create JitterThreshold for LTE & 3G WatchTypes
    /// Ex: [ExcludesJitterThreshold()] - controller will always create JitterThreshold for any WatchType
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    [MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
    public sealed class ExcludesJitterThresholdAttribute : Attribute
    {
        /// <summary>
        /// An empty list, from either constructor, means nothing is excluded.
        /// </summary>
        private readonly List<WatchType> excludedWatchTypes;

        public ExcludesJitterThresholdAttribute()
        {
            excludedWatchTypes = new List<WatchType>();            
        }

        public ExcludesJitterThresholdAttribute(params WatchType[] watchTypes)
        {
            // A null params array is treated as empty, so the attribute then excludes nothing.
            excludedWatchTypes = new List<WatchType>(watchTypes ?? new WatchType[] { });
        }

        /// <summary>
        /// Inherited attributes count. The result is false when the type has no attribute or when
        /// the list lacks watchType.
        /// </summary>
        public static bool IsExcluded(Type type, WatchType watchType)
        {
            var attribute = Attribute.GetCustomAttribute(type, typeof(ExcludesJitterThresholdAttribute), true) as ExcludesJitterThresholdAttribute;

            return attribute?.excludedWatchTypes?.Contains(watchType) == true;
        }
    }
}
