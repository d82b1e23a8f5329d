/*
 * Declares a camera device that is auto-discovered, tagged with the Meraki manufacturer and the
 * camera category, and serialized with camel-case JSON names. It adds nothing to its IoTDevice
 * base beyond an id constructor.
 */
using System.Diagnostics.CodeAnalysis;
using Ralnovex.Driver.Attributes;
using Ralnovex.Driver.Network;
using Ralnovex.Driver.Network.Snmp;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ralnovex.Driver.Meraki.SdWan
{
    [AutoDiscovered]
    [Manufacturer(Name = "Meraki")]
    [DeviceCategory(Category = DeviceCategory.Camera)]
    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public sealed class Camera : IoTDevice
    {
        [SuppressMessage("Usage", "CA2214:Do not call overridable methods in constructors", Justification = "System.Text.Json Serialization")]
        public Camera(string id) : base(id)
        {
        }
    }
}
