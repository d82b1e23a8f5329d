/*
 * Meraki access point model that extends the base network wireless access point and adds host
 * details, a link and a location to satisfy IDeviceInformation, ILinkable and ILocatable.
 */
using Ralnovex.Driver.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;

namespace Ralnovex.Driver.Meraki.SdWan
{
    /// <summary>
    /// The attributes tag the type as auto-discovered wireless infrastructure from the Meraki
    /// manufacturer, and the camel-case strategy serializes Host as "host" and Link as "link".
    /// </summary>
    [AutoDiscovered]
    [DeviceCategory(Category = DeviceCategory.NetworkWirelessInfrastructure)]
    [Manufacturer(Name = "Meraki")]
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class WirelessAccessPoint : Network.WirelessAccessPoint, IDeviceInformation, ILinkable, ILocatable
    {
        /// <inheritdoc />
        public WirelessAccessPoint()
        { }

        /// <inheritdoc />
        public WirelessAccessPoint(string id) : base(id)
        { }

        /// <inheritdoc />
        public HostDetails Host { get; set; }

        /// <inheritdoc />
        public Uri Link { get; set; }

        /// <inheritdoc />
        public Location Location { get; set; }
    }
}
