using System.Runtime.Serialization;

namespace Ralnovex.Driver.Samples
{
    /// <summary>
    /// Radio technology that a cellular sample reports.
    /// </summary>
    public enum NetworkType
    {
        Unknown,
        None,
        Gprs,
        Gsm,
        Edge,
        Cdma,
        Wcdma,
        Hspa,
        Hsdpa,
        Hsupa,
        HspaPlus,
        Lte,
        Amps,
        Hdr,
        Gps,
        Wlan,

        // The Meraki driver's name for HSPA+.
        Hspap = HspaPlus
    }

    /// <summary>
    /// Link state of one switch port.
    /// </summary>
    public enum PortState
    {
        Unknown,

        /// <summary>
        /// Port state is up.
        /// </summary>
        Up,

        /// <summary>
        /// Port state is down.
        /// </summary>
        Down,

        // The Meraki driver's names for the same states.
        PORT_STATE_GOOD = Up,
        PORT_STATE_BAD = Down
    }

    /// <summary>
    /// Blip colors a tunnel sample can show; Blue is only in the uplink set.
    /// </summary>
    public enum TunnelBlipColor
    {
        Unknown,
        None,
        Maroon,
        Red,
        Mustard,

        // The name the drivers give a tunnel with no blip.
        Green = None,

        // The Fortinet driver's names: a tunnel that is up, down, on a device that is down, and
        // gone or not answering.
        MintGreen = None,
        LightOrange = Red,
        MaroonRed = Maroon,
        Orange = Mustard
    }

    /// <summary>
    /// Blip colors an uplink sample can show.
    /// </summary>
    public enum UplinkBlipColor
    {
        Unknown,
        None,
        Blue,
        Maroon,
        Red,
        Mustard,

        // The Meraki driver's names: an uplink that is up, failed or connecting, and disabled or
        // not connected.
        Green = None,
        Up = None,
        RoseMadder = Red,
        Alarm = Red,
        Burgundy = Maroon,
        Down = Maroon,

        // The Fortinet driver's names: an uplink on a device that is down or not answered, and
        // one whose device is gone or whose poll failed.
        MaroonRed = Maroon,
        LightOrange = Mustard,
        Orange = Mustard
    }

    /// <summary>
    /// Radio band used to key wireless access point utilization values.
    /// </summary>
    public enum WirelessBand
    {
        Unknown,
        Radio24GHz,
        Radio5GHz,
        Radio6GHz,

        // The Meraki driver's names for the same bands.
        Band2_4GHz = Radio24GHz,
        Band5GHz = Radio5GHz,
        Band6GHz = Radio6GHz
    }

    /// <summary>
    /// The values are fixed explicitly because the numbers are part of the data contract;
    /// renumbering or reordering would change what goes over the wire.
    /// </summary>
    [DataContract]
    public enum WatchType
    {
        [DataMember]
        Unknown = 0,

        [DataMember]
        LinkHealthAdsl = 1,

        [DataMember]
        Tunnel = 2,

        [DataMember]
        PerformanceMos = 3,

        [DataMember]
        PerformancePrecision = 4,

        [DataMember]
        Switch = 5,

        [DataMember]
        WirelessAccessPoint = 6,

        [DataMember]
        Cellular = 7,

        [DataMember]
        HttpServer = 8,

        [DataMember]
        DeviceStatus = 9,

        // The names the drivers give the same watches: an uplink, and a tunnel as a WAN link
        // across the overlay.
        Uplink = LinkHealthAdsl,
        WanLinkMultipath = LinkHealthAdsl,
        WanLink = Tunnel,

        // The Meraki driver's names: the uplink (of an appliance, a switch or a cellular gateway),
        // its loss and latency test, the tunnel and its MOS test, a switch's ports, an access
        // point, a cellular connection and the status of a device or the controller.
        UplinkStateWatch = LinkHealthAdsl,
        UPLINK = LinkHealthAdsl,
        METRIC_TYPE_UPLINK = LinkHealthAdsl,
        CellularUplink = LinkHealthAdsl,
        UPLINKPERFORMANCE = PerformancePrecision,
        PermissibleJitter = PerformancePrecision,
        TunnelWatch = Tunnel,
        TunnelMos = PerformanceMos,
        METRIC_TYPE_ETHERNET_PORT = Switch,
        Port = Switch,
        Wap = WirelessAccessPoint,
        CellularLoad = Cellular,
        ControllerIsUp = DeviceStatus,

        // The Fortinet driver's name for a tunnel member's health-check test.
        TunnelPerformance = PerformancePrecision,

        // The ThousandEyes driver's names: an agent's link health (which its attributes call its
        // report), and its ping test.
        LinkHealth = LinkHealthAdsl,
        Report = LinkHealthAdsl,
        Ping = PerformancePrecision
    }

    /// <summary>
    /// Priority of a sample.
    /// </summary>
    public enum SamplePriority
    {
        /// <summary>
        /// The primary sample from a device.
        /// </summary>
        Primary = default(int),

        /// <summary>
        /// An optional secondary sample.
        /// </summary>
        Secondary = 1,

        /// <summary>
        /// The *only* available sample from the device.
        /// </summary>
        Only = 2
    }

    /// <summary>
    /// Quality of a particular sample.
    /// </summary>
    public enum SampleQuality
    {
        /// <summary>
        /// No data was returned.
        /// </summary>
        None,

        /// <summary>
        /// The device was determined to be unreachable.
        /// </summary>
        Unreachable,

        /// <summary>
        /// A full sample with all relevant data present.
        /// </summary>
        Full,

        /// <summary>
        /// A partial sample.
        /// </summary>
        Partial
    }

    /// <summary>
    /// Unlike SampleQuality, the first value here is Undefined, so a default InterfaceState means
    /// "unknown" rather than "none".
    /// </summary>
    public enum InterfaceState
    {
        /// <summary>
        /// The state of the interface is unknown.
        /// </summary>
        Undefined,

        /// <summary>
        /// The device that contains this interface is unreachable.
        /// </summary>
        Unreachable,

        Up,

        OperationallyDown,

        AdministrativelyDown,

        Testing
    }
}
