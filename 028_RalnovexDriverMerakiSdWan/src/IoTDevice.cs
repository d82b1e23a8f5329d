/*
 * Base for Meraki devices that adds host details, a link, a location and a watch collection to
 * Device, with JSON property names written in camel case. Equality requires the same runtime type,
 * then compares base state, these three values and the watches in order, while the hash code comes
 * from the base alone.
 */
using System;
using System.Linq;
using Ralnovex.Driver.Attributes;
using Ralnovex.Driver.Samples;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.SdWan
{
    [Manufacturer(Name = "Meraki")]
    [AutoDiscovered]
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public abstract class IoTDevice : Device, IDeviceInformation, ILinkable, ILocatable, IPollable
    {
        protected IoTDevice(string id) : base(id)
        {
            Watches = new WatchCollection();
        }

        public HostDetails Host { get; set; }

        public Uri Link { get; set; }
        
        public Location Location { get; set; }
        
        /// <summary>
        /// Kept out of serialized JSON; it is created empty in the constructor and is never
        /// replaced, so it is never null.
        /// </summary>
        [JsonIgnore]
        public WatchCollection Watches { get; }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((IoTDevice) obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        protected bool Equals(IoTDevice other)
        {
            return base.Equals(other) &&
                   object.Equals(Host, other.Host) &&
                   object.Equals(Link, other.Link) &&
                   object.Equals(Location, other.Location) &&
                   Watches.SequenceEqual(other.Watches);
        }
    }
}
