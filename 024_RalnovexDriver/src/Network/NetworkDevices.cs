using Newtonsoft.Json;
using Ralnovex.Driver.Samples;

namespace Ralnovex.Driver.Network
{
    /// <summary>
    /// A device with uplinks and tunnels.
    /// </summary>
    public class NetworkDevice : Device, INetworkDevice
    {
        public NetworkDevice()
        {
        }

        public NetworkDevice(string id) : base(id)
        {
        }

        public NetworkInterfaceCollection Interfaces { get; } = new NetworkInterfaceCollection();

        public TunnelCollection Tunnels { get; } = new TunnelCollection();
    }

    /// <summary>
    /// A switch, with its ports and watches.
    /// </summary>
    public class Switch : Device, ISwitch, IPollable
    {
        public Switch()
        {
        }

        public Switch(string id) : base(id)
        {
        }

        public PortCollection Ports { get; } = new PortCollection();

        public WatchCollection Watches { get; } = new WatchCollection();
    }

    /// <summary>
    /// A wireless access point, known by its MAC address, and its watches.
    /// </summary>
    public class WirelessAccessPoint : Device, IWirelessAccessPoint, IPollable
    {
        public WirelessAccessPoint()
        {
        }

        public WirelessAccessPoint(string id) : base(id)
        {
        }

        public string MacAddress { get; set; }

        public WatchCollection Watches { get; } = new WatchCollection();
    }

    /// <summary>
    /// A cellular gateway: a network device with SIMs, and watches.
    /// </summary>
    public class CellularGateway : NetworkDevice, ICellularGateway, IPollable
    {
        public CellularGateway()
        {
        }

        public CellularGateway(string id) : base(id)
        {
        }

        public string MacAddress { get; set; }

        [JsonProperty]
        public CellularDetails CellularDetails { get; private set; } = new CellularDetails();

        public AutoDiscoverCellularOptions AutoDiscoverCellular { get; set; }

        public WatchCollection Watches { get; } = new WatchCollection();
    }
}
