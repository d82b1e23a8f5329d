/*
 * Json.NET contract resolver that can force the Children and Watches properties back into
 * serialization. Clone.Device relies on it to include child devices and watches in a copy.
 */
using System;
using System.Reflection;
using Ralnovex.Driver.Samples;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
namespace Ralnovex.Driver
{
    internal sealed class CloneContractResolver : DefaultContractResolver
    {
        private readonly bool includeChildren;
        private readonly bool includeWatches;

        public CloneContractResolver(bool includeChildren, bool includeWatches)
        {
            this.includeChildren = includeChildren;
            this.includeWatches = includeWatches;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            // A false flag leaves the base decision as it is, so the property is dropped only
            // where it is already ignored, as with the [JsonIgnore] Children of Device. The name
            // test ignores case, but the type must be exactly DeviceCollection.
            if (includeChildren && member.Name.Equals("Children", StringComparison.OrdinalIgnoreCase) &&
                property.PropertyType == typeof(DeviceCollection))
            {
                property.Ignored = false;
            }

            if (includeWatches && member.Name.Equals("Watches", StringComparison.OrdinalIgnoreCase) &&
                property.PropertyType == typeof(WatchCollection))
            {
                property.Ignored = false;
            }

            return property;
        }
    }
}
