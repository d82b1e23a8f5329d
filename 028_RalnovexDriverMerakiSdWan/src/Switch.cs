/*
 * Defines the Meraki switch device, adding to the network switch a user-editable port detail flag,
 * host details, a link and a location. Equality and hashing cover these fields on top of the base
 * ones, so the two stay consistent.
 */
using Ralnovex.Driver.Attributes;
using Ralnovex.Driver.Dtos;
using Ralnovex.Driver.Samples;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.SdWan
{
    [AutoDiscovered]
    [Manufacturer(Name = "Meraki")]
    [DeviceCategory(Category = DeviceCategory.Ethernet_Switch)]
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    [ExcludesTrafficLoad(WatchType.Port)]
    public sealed class Switch : Network.Switch, ILinkable, IDeviceInformation, ILocatable
    {
        public Switch()
        {
        }

        public Switch(string id) : base(id)
        {
        }

        /// <summary>
        /// DefaultValueHandling.Include makes the flag serialize as switchPortDetail even when it
        /// is false.
        /// </summary>
        [JsonProperty("switchPortDetail", DefaultValueHandling = DefaultValueHandling.Include)]
        [Tab("Features", 1, false)]
        [Display(Order = 1)]
        [UserConfigured(Editable.Read | Editable.Write, true)]
        [HtmlClass("noneList")]
        [ControlType(ControlType.TextArea)]
        [DisplayName("Switch Port Detail")]
        public bool SwitchPortDetail { get; set; }
        public HostDetails Host { get; set; }
        public Uri Link { get; set; }
        public Location Location { get; set; }

        /// <summary>
        /// Only another Switch can be equal; any other object, including null, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is Switch other))
                return false;

            return Equals(other);
        }

        private bool Equals(Switch other)
        {
            // Equals(Host, other.Host) resolves to the static object.Equals, which treats two
            // nulls as equal and calls no method on a null value.
            return base.Equals(other)
                   && SwitchPortDetail == other.SwitchPortDetail
                   && Equals(Host, other.Host)
                   && Equals(Link, other.Link)
                   && Equals(Location, other.Location);
        }

        public override int GetHashCode()
        {
            // The unchecked block lets the multiply-and-xor wrap on overflow instead of throwing.
            // Null members add 0, which matches Equals treating two nulls as equal, so equal
            // switches get equal hashes.
            unchecked
            {
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ SwitchPortDetail.GetHashCode();
                hashCode = (hashCode * 397) ^ (Host != null ? Host.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Link != null ? Link.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Location != null ? Location.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
