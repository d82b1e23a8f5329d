/*
 * Registers the Meraki IoT sensor as an auto-discovered device in the IoT sensor category with
 * camelCase JSON names; it adds nothing to IoTDevice.
 */
using Ralnovex.Driver.Attributes;
using Ralnovex.Driver.Samples;
using Newtonsoft.Json;

namespace Ralnovex.Driver.Meraki.SdWan
{
    [AutoDiscovered]
    [Manufacturer(Name = "Meraki")]
    [DeviceCategory(Category = DeviceCategory.IoTSensor)]
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public sealed class Sensor : IoTDevice
    {
        public Sensor(string id) : base(id)
        {
        }
    }
}
