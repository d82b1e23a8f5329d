/*
 * Models a Meraki router-category device found by auto-discovery. It carries SNMP v2 and v3
 * credentials, host, link, location, MAC address and an in-memory watch collection. Equality
 * compares every one of these along with the base, with watches compared in order, while the hash
 * comes from the base alone.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Ralnovex.Driver.Attributes;
using Ralnovex.Driver.Network;
using Ralnovex.Driver.Network.Snmp;
using Ralnovex.Driver.Samples;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Ralnovex.Driver.Meraki.SdWan
{
    [AutoDiscovered]
    [Manufacturer(Name = "Meraki")]
    [DeviceCategory(Category = DeviceCategory.Router)]
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    [ExcludesJitterThreshold(WatchType.PermissibleJitter)]
    public class Device : NetworkDevice, IDeviceInformation, ISnmpV2, ISnmpV3, ILinkable, ILocatable, IPollable
    {
        /// <summary>
        /// Watches is get-only, so this constructor is the one place it is set. Every Device
        /// therefore starts with an empty collection that is never null.
        /// </summary>
        [SuppressMessage("Usage", "CA2214:Do not call overridable methods in constructors", Justification = "System.Text.Json Serialization")]
        public Device(string id) : base(id)
        {
            Watches = new WatchCollection();
        }
        /// <summary>
        /// The authentication key, privacy key and community string are SNMP secrets, marked so
        /// that UI fields mask them.
        /// </summary>
        [PasswordPropertyText(true)]
        [DisplayName("Authentication Key")]
        public string AuthenticationKey { get; set; }

        /// <summary>
        /// StringEnumConverter writes the protocol enums as names rather than numbers in JSON.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [DisplayName("Authentication Protocol")]
        public AuthenticationProtocol AuthenticationProtocol { get; set; }

        [PasswordPropertyText(true)]
        [DisplayName("Community String")]
        public string CommunityString { get; set; }

        public HostDetails Host { get; set; }

        public Uri Link { get; set; }

        public Location Location { get; set; }

        [DisplayName("MAC Address")]
        public string MacAddress { get; set; }

        [PasswordPropertyText(true)]
        [DisplayName("Privacy Key")]
        public string PrivacyKey { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [DisplayName("Privacy Protocol")]
        public PrivacyProtocol PrivacyProtocol { get; set; }

        public string Username { get; set; }

        /// <summary>
        /// A plain int with no range check in this class.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// JsonIgnore keeps the watches out of serialized device data, so a deserialized Device
        /// starts with the empty collection from its constructor.
        /// </summary>
        [JsonIgnore]
        public WatchCollection Watches { get; }

        public override bool Equals(object obj)
        {
            // The pattern match also accepts subclasses of Device, because the class is not sealed
            // and there is no exact-type check here.
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            return (obj is Device a) && Equals(a);
        }

        #region IEquatable..

        /// <summary>
        /// The static object.Equals compares Host, Link and Location and treats two nulls as equal.
        /// SequenceEqual requires the watches to match element by element in the same order, so the
        /// same watches in a different order make two devices unequal.
        /// </summary>
        private bool Equals(Device other)
        {
            return base.Equals(other) &&
                   AuthenticationKey == other.AuthenticationKey &&
                   AuthenticationProtocol == other.AuthenticationProtocol &&
                   CommunityString == other.CommunityString &&
                   Equals(Host, other.Host) &&
                   MacAddress == other.MacAddress &&
                   PrivacyKey == other.PrivacyKey &&
                   PrivacyProtocol == other.PrivacyProtocol &&
                   Equals(Link, other.Link) &&
                   Username == other.Username &&
                   Version == other.Version &&
                   Equals(Location, other.Location) &&
                   Watches.SequenceEqual(other.Watches);
        }

        /// <summary>
        /// Only the base hash is used, so the credentials and watches compared in Equals do not
        /// change it.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion IEquatable..
    }
}
