using System;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    /// <summary>
    /// None is returned for types that carry no DeviceCategoryAttribute.
    /// </summary>
    public enum DeviceCategory
    {
        None = 0,
        SdWanController = 1,
        SdWanDevice = 2,
        Switch = 3,
        SdWanWirelessAccessPoint = 4,
        CellularGateway = 5,
        PerformanceAgent = 6,
        Camera = 7,
        Sensor = 8,

        // The names the drivers give the same categories.
        Network = SdWanController,
        Routing = SdWanDevice,

        // The names the WiFi drivers give the same categories.
        WiFiController = SdWanController,
        WAP = SdWanWirelessAccessPoint,

        // The Meraki driver's names for the same categories.
        SDWAN = SdWanController,
        Router = SdWanDevice,
        Ethernet_Switch = Switch,
        NetworkWirelessInfrastructure = SdWanWirelessAccessPoint,
        CellularModem = CellularGateway,
        Cellular = CellularGateway,
        IoTSensor = Sensor,

        // The Fortinet driver's names: the FortiManager, and a FortiGate.
        Management = SdWanController,
        Sdwan = SdWanDevice,

        // The ThousandEyes driver's name for an agent.
        EndPoint = PerformanceAgent
    }

    [AttributeUsage(AttributeTargets.Class)]
    [MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
    public class DeviceCategoryAttribute : Attribute
    {
        /// <summary>
        /// The lookup includes inherited attributes, and a missing attribute yields None rather
        /// than null.
        /// </summary>
        public static DeviceCategory Get(Type type)
        {
            var category = Attribute.GetCustomAttribute(type, typeof(DeviceCategoryAttribute), true) as DeviceCategoryAttribute;
            return category != null ? category.Category : DeviceCategory.None;
        }

        public DeviceCategory Category { get; set; }
    }
}
