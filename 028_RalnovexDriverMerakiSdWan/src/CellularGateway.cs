/*
 * Models a Meraki cellular gateway that is found by auto-discovery. It adds host details, a link
 * and a location to the base cellular gateway, and equality covers these. The ExcludesTrafficLoad
 * attribute names the cellular load watch type for this device.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Ralnovex.Driver.Attributes;
using Ralnovex.Driver.Network;
using Ralnovex.Driver.Network.Snmp;
using Ralnovex.Driver.Samples;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ralnovex.Driver.Meraki.SdWan
{
    [AutoDiscovered]
    [Manufacturer(Name = "Meraki")]
    [DeviceCategory(Category = DeviceCategory.CellularModem)]
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    [ExcludesTrafficLoad(WatchType.CellularLoad)]
    public sealed class CellularGateway : Network.CellularGateway, IDeviceInformation, ILinkable, ILocatable, IEquatable<CellularGateway>
    {
        /// <summary>
        /// The parameterless constructor lets a JSON deserializer create the object before it sets
        /// the properties.
        /// </summary>
        [SuppressMessage("Usage", "CA2214:Do not call overridable methods in constructors", Justification = "System.Text.Json Serialization")]
        public CellularGateway()
        {
        }

        [SuppressMessage("Usage", "CA2214:Do not call overridable methods in constructors", Justification = "System.Text.Json Serialization")]
        public CellularGateway(string id) : base(id)
        {
        }

        public HostDetails Host { get; set; }

        public Uri Link { get; set; }

        public Location Location { get; set; }

        #region IEquatable..

        /// <summary>
        /// Runs the base comparison first, then compares the three added properties with the static
        /// object.Equals, which counts two nulls as equal.
        /// </summary>
        public bool Equals(CellularGateway other)
        {
            return base.Equals(other) &&
                   Equals(Host, other.Host) &&
                   Equals(Link, other.Link) &&
                   Equals(Location, other.Location);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The class is sealed, so this exact-type check lets through only CellularGateway
            // instances before the cast.
            if (obj.GetType() != GetType()) return false;
            return Equals((CellularGateway)obj);
        }

        /// <summary>
        /// Host, Link and Location do not feed the hash, so objects that are equal here still hash
        /// alike whenever the base Equals and GetHashCode agree.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion IEquatable..
    }
}
