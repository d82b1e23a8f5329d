using Newtonsoft.Json;
using Ralnovex.Driver.Samples;

namespace Ralnovex.Driver.Network
{
    /// <summary>
    /// A device with uplinks and tunnels.
    /// </summary>
    public class NetworkDevice : Device, INetworkDevice
    {
        public NetworkDevice(string id) : base(id)
        {
            Interfaces = new NetworkInterfaceCollection();
            Tunnels = new TunnelCollection();
        }

        public NetworkInterfaceCollection Interfaces { get; }

        public TunnelCollection Tunnels { get; }
    }

    /// <summary>
    /// A switch, with its ports and watches.
    /// </summary>
    public class Switch : Device, ISwitch, IPollable
    {
        public Switch(string id) : base(id)
        {
            Ports = new PortCollection();
            Watches = new WatchCollection();
        }

        public PortCollection Ports { get; }

        public WatchCollection Watches { get; }
    }

    /// <summary>
    /// A wireless access point, known by its MAC address.
    /// </summary>
    public class WirelessAccessPoint : Device, IWirelessAccessPoint
    {
        public WirelessAccessPoint()
        {
        }

        public WirelessAccessPoint(string id) : base(id)
        {
        }

        public string MacAddress { get; set; }
    }

    /// <summary>
    /// A cellular gateway: a network device with SIMs, and watches.
    /// </summary>
    public class CellularGateway : NetworkDevice, ICellularGateway, IPollable
    {
        public CellularGateway(string id) : base(id)
        {
            CellularDetails = new CellularDetails();
            Watches = new WatchCollection();
        }

        public string MacAddress { get; set; }

        [JsonProperty]
        public CellularDetails CellularDetails { get; private set; }

        public AutoDiscoverCellularOptions AutoDiscoverCellular { get; set; }

        public WatchCollection Watches { get; }
    }
}
