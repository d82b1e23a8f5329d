/*
 * Converts Meraki API DTOs gathered during discovery into the driver's network model: a
 * controller, SD-WAN appliances, switches with ports, wireless access points, cellular gateways,
 * IoT devices, uplink interfaces, VPN tunnels and performance tests. Each batch method builds a
 * network-id-to-name map filtered by product type and a serial-keyed inventory map, keeps matching
 * device DTOs, removes duplicate serials, maps each DTO through its single-device method, and
 * drops the nulls those return for devices outside the mapped networks. The single-device methods
 * share private helpers for host details, licenses, links, MAC text and display names. Tunnel and
 * performance test ids are hyphen-joined parts that the TryParse methods split apart again.
 */
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using Ralnovex.Driver.Network;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using Port = Ralnovex.Driver.Network.Port;

namespace Ralnovex.Driver.Meraki.SdWan
{
    /// <summary>
    /// Stateless apart from the factory and logger, so one instance can map several discovery
    /// passes.
    /// </summary>
    internal class ModelMapper
    {
        /// <summary>
        /// Creates every model object this mapper returns; devices are created from their serial,
        /// and the controller without one.
        /// </summary>
        private readonly DeviceFactory deviceFactory;
        /// <summary>
        /// Optional; every use goes through the null-conditional operator, so a null logger
        /// silences all logging here.
        /// </summary>
        private readonly ILog log;

        public ModelMapper(ILog log = null)
        {
            this.deviceFactory = new DeviceFactory();
            this.log = log;
        }

        /// <summary>
        /// Returns null when the device's network id is not in networkMapping, which is how the
        /// batch method drops gateways outside cellular-gateway networks. Throws
        /// ArgumentNullException for a null deviceDto, networkMapping or inventoryDto, but not for
        /// a null licensesOverviewDto.
        /// </summary>
        public CellularGateway ToCellularGateway(Controller currentController, DeviceDto deviceDto, IReadOnlyDictionary<string, string> networkMapping, InventoryDto inventoryDto, LicensesOverviewDto licensesOverviewDto)
        {
            if (deviceDto == null)
            {
                throw new ArgumentNullException(nameof(deviceDto));
            }

            if (networkMapping == null)
            {
                throw new ArgumentNullException(nameof(networkMapping));
            }

            if (inventoryDto == null)
            {
                throw new ArgumentNullException(nameof(inventoryDto));
            }

            if (networkMapping.TryGetValue(deviceDto.NetworkId, out var networkName) == false)
            {
                return null;
            }

            var device = this.deviceFactory.Create<CellularGateway>(deviceDto.Serial);
            device.Enabled = true;
            device.Host = ModelMapper.ToHostDetails(deviceDto, inventoryDto, licensesOverviewDto);
            device.Link = ModelMapper.ToLink(deviceDto.Url);
            device.Location = new Location(deviceDto.NetworkId) { Name = networkName };
            device.MacAddress = ModelMapper.ToMacAddress(deviceDto.MacAddress);
            device.Name = ModelMapper.FormatName(deviceDto.Name, device.MacAddress);
            // Copies the controller-level auto-discovery setting onto each gateway, so every
            // gateway mapped in one pass shares that flag.
            device.AutoDiscoverCellular = currentController.AutoDiscoverCellular;

            return device;
        }

        public IList<CellularGateway> ToCellularGateways(Controller currentController, DiscoveryData data)
        {
            // Keeps only networks with a non-empty id whose product types list contains
            // "cellularGateway" as an exact element. This is the same filter as
            // ToNetworkMappingExactMatch, applied inline.
            var cgNetworks = data.Networks.Where(network => ModelMapper.CouldHaveDevicesOfType(network, "cellularGateway"));

            var networkMapping = cgNetworks.ToDictionary(network => network.Id, network => network.Name);
            var inventoryMapping = ModelMapper.ToInventoryMapping(data.Inventory);

            // The Distinct call keeps the first DTO for each serial, compared case-insensitively.
            // A device whose serial is not in the inventory map is passed with a null inventory
            // entry.
            return data.Devices
                .Where(device =>
                    device.IsCellularGateway)
                .Distinct(ModelMapper.deviceComparer)
                .Select(device => this.ToCellularGateway(currentController, device, networkMapping, inventoryMapping.TryGetValue(device.Serial, out var inventory) ? inventory : null, data.LicensesOverview))
                .Where(device => device != null)
                .ToList();
        }

        /// <summary>
        /// organizationUrl goes through ToLink, so an empty, relative or malformed URL leaves Link
        /// null instead of throwing.
        /// </summary>
        public Controller ToController(string organizationId, string organizationName, string organizationUrl)
        {
            var controller = this.deviceFactory.Create<Controller>();
            controller.OrganizationId = organizationId;
            controller.OrganizationName = organizationName;
            controller.Link = ModelMapper.ToLink(organizationUrl);
            return controller;
        }

        /// <summary>
        /// Unlike the other single-device mappers, a null inventoryDto is allowed. It is only
        /// logged at debug level, and license data then comes from licensesOverviewDto, or is an
        /// empty list if that is null too.
        /// </summary>
        public Device ToDevice(DeviceDto deviceDto, IReadOnlyDictionary<string, string> networkMapping, InventoryDto inventoryDto, LicensesOverviewDto licensesOverviewDto)
        {
            if (deviceDto == null)
            {
                throw new ArgumentNullException(nameof(deviceDto));
            }

            if (networkMapping == null)
            {
                throw new ArgumentNullException(nameof(networkMapping));
            }

            if (inventoryDto == null)
            {
                log?.DebugFormat("No inventory entry for device {0}; mapping without inventory data.", deviceDto.Serial);
            }

            // Devices whose network is not among the appliance networks are dropped by returning
            // null; the batch caller filters the nulls out.
            if (networkMapping.TryGetValue(deviceDto.NetworkId, out var networkName) == false)
            {
                return null;
            }

            var device = this.deviceFactory.Create<Device>(deviceDto.Serial);
            device.Enabled = true;
            device.Host = ModelMapper.ToHostDetails(deviceDto, inventoryDto, licensesOverviewDto);
            device.Link = ModelMapper.ToLink(deviceDto.Url);
            device.Location = new Location(deviceDto.NetworkId) { Name = networkName };
            device.MacAddress = ModelMapper.ToMacAddress(deviceDto.MacAddress);
            device.Name = ModelMapper.FormatName(deviceDto.Name, device.MacAddress);
            device.Version = 5;

            return device;
        }

        /// <summary>
        /// Maps only networks whose product types include exactly "appliance". Devices are selected
        /// by the DTO's IsSdWanDevice flag, not by network type.
        /// </summary>
        public IList<Device> ToDevices(DiscoveryData data)
        {
            var networkMapping = ModelMapper.ToNetworkMappingExactMatch(data.Networks, "appliance");
            var inventoryMapping = ModelMapper.ToInventoryMapping(data.Inventory);

            return data.Devices
                .Where(device =>
                    device.IsSdWanDevice)
                .Distinct(ModelMapper.deviceComparer)
                .Select(device => this.ToDevice(device, networkMapping, inventoryMapping.TryGetValue(device.Serial, out var inventory) ? inventory : null, data.LicensesOverview))
                .Where(device => device != null)
                .ToList();
        }

        /// <summary>
        /// Generic form of the device mappers for any IoTDevice subtype. Its only check is the
        /// network lookup, and it returns default(T), which is null for these class types, when the
        /// network is not mapped.
        /// </summary>
        public T ToIoTDevice<T>(DeviceDto deviceDto, IReadOnlyDictionary<string, string> networkMapping, InventoryDto inventoryDto, LicensesOverviewDto licensesOverviewDto)
            where T : IoTDevice
        {

            if (networkMapping.TryGetValue(deviceDto.NetworkId, out var networkName) == false)
            {
                return default(T);
            }

            var device = this.deviceFactory.Create<T>(deviceDto.Serial);
            device.Enabled = true;
            device.Host = ModelMapper.ToHostDetails(deviceDto, inventoryDto, licensesOverviewDto);
            device.Link = ModelMapper.ToLink(deviceDto.Url);
            device.Location = new Location(deviceDto.NetworkId) { Name = networkName };
            // The MAC is used only as the name fallback; IoT devices do not get a MacAddress
            // property set here.
            device.Name = ModelMapper.FormatName(deviceDto.Name, ModelMapper.ToMacAddress(deviceDto.MacAddress));

            return device;
        }

        /// <summary>
        /// The caller chooses both the device predicate and the network type, and the network type
        /// is matched as a case-insensitive substring. For example, "sensor" would match any
        /// product type containing that text.
        /// </summary>
        public IList<T> ToIoTDevices<T>(DiscoveryData data, string networkType, Func<DeviceDto, bool> predicate)
            where T : IoTDevice
        {
            var networkMapping = ModelMapper.ToNetworkMappingPartialMatch(data.Networks, networkType);
            var inventoryMapping = ModelMapper.ToInventoryMapping(data.Inventory);

            return data.Devices
                .Where(predicate)
                .Distinct(ModelMapper.deviceComparer)
                .Select(device => this.ToIoTDevice<T>(device, networkMapping, inventoryMapping.TryGetValue(device.Serial, out var inventory) ? inventory : null, data.LicensesOverview))
                .Where(device => device != null)
                .ToList();
        }

        /// <summary>
        /// Maps a cellular gateway uplink. The address is the uplink IP, or the public IP when that
        /// is null, and the interface is always API-polled at the poller's interval.
        /// </summary>
        public NetworkInterface ToNetworkInterface(CellularUplinkDto uplink)
        {
            if (uplink == null)
            {
                throw new ArgumentNullException(nameof(uplink));
            }

            return new NetworkInterface(GetInterfaceKey(uplink.Interface))
            {
                Address = uplink.IP ?? uplink.PublicIp,
                Name = uplink.Interface,
                IsApiPolled = true,
                PollInterval = Poller.PollInterval,
                Status = ToNetworkInterfaceCellularStatus(uplink.Status),
                InterfaceType = NetworkInterfaceType.Cellular,
                Speed =
                {
                    Up = Speed.FromGbps(1),
                    Down = Speed.FromGbps(1)
                }
            };
        }

        /// <summary>
        /// Maps an appliance uplink, returning null for any interface whose name starts with
        /// neither "WAN" nor "Cellular", ignoring case. readyAsDormant is passed to the status
        /// mapping, so a "ready" uplink can be reported as Dormant.
        /// </summary>
        public NetworkInterface ToNetworkInterface(bool isApiPolled, DeviceUplinkDto uplink, UplinkSettingsDto uplinkSettings, bool readyAsDormant)
        {
            if (uplink == null)
            {
                throw new ArgumentNullException(nameof(uplink));
            }

            if (uplinkSettings == null)
            {
                throw new ArgumentNullException(nameof(uplinkSettings));
            }

            var isCellular = uplink.Interface.StartsWith("Cellular", StringComparison.InvariantCultureIgnoreCase);

            if (uplink.Interface.StartsWith("WAN", StringComparison.InvariantCultureIgnoreCase) == false && !isCellular)
            {
                return null;
            }

            // The key strips spaces and lowercases, so "WAN 1" becomes "wan1". The same key is
            // used to look up bandwidth limits below, so the settings dictionary must use that
            // form.
            var interfaceKey = ModelMapper.GetInterfaceKey(uplink.Interface);
            var interfaceIndex = ModelMapper.GetInterfaceIndex(uplink);
            var dtoInterface = new NetworkInterface(interfaceKey)
            {
                Address = isCellular ? uplink.IP?.ToString() : uplink.PublicIP?.ToString(),
                Name = uplink.Interface,
                Index = interfaceIndex,
                IsApiPolled = isApiPolled,
                PollInterval = isApiPolled ? Poller.PollInterval : null,
                Status = ModelMapper.ToNetworkInterfaceStatus(uplink.Status, readyAsDormant),
                InterfaceType = isCellular ? NetworkInterfaceType.Cellular : NetworkInterfaceType.Wired
            };

            // When no limit exists for the key, or the entry is null, Speed is left at whatever
            // NetworkInterface starts with. Limits are in kilobits per second and are scaled to
            // bits: 50000 becomes 50,000,000.
            if (uplinkSettings.BandwidthLimits.TryGetValue(interfaceKey, out var bandwidthLimit) && bandwidthLimit != null)
            {
                dtoInterface.Speed.Up = ModelMapper.ToBitsPerSecond(bandwidthLimit.LimitUp);
                dtoInterface.Speed.Down = ModelMapper.ToBitsPerSecond(bandwidthLimit.LimitDown);
            }

            return dtoInterface;
        }

        /// <summary>
        /// Builds a switch and, unless it is dormant, its ports. The port-detail flag comes from
        /// the switch of the same serial found in existingSwitches if there is one, and otherwise
        /// from defaultSwitchPortDetail. Throws ArgumentNullException for a null deviceDto,
        /// networkMapping or inventoryDto.
        /// </summary>
        public Switch ToSwitch(DeviceDto deviceDto, bool isDormant, IReadOnlyDictionary<string, string> networkMapping, InventoryDto inventoryDto, LicensesOverviewDto licensesOverviewDto, List<MerakiSwitchPort> ports, List<SwitchPortStatusDto> deviceSwitchPortStatusDtos, Dictionary<(string DeviceSerial, string PortId), Port> existingPortLookup, Dictionary<string, Switch> existingSwitches, bool defaultSwitchPortDetail)
        {
            if (deviceDto == null)
            {
                throw new ArgumentNullException(nameof(deviceDto));
            }

            if (networkMapping == null)
            {
                throw new ArgumentNullException(nameof(networkMapping));
            }

            if (inventoryDto == null)
            {
                throw new ArgumentNullException(nameof(inventoryDto));
            }

            if (networkMapping.TryGetValue(deviceDto.NetworkId, out var networkName) == false)
            {
                return null;
            }

            var device = this.deviceFactory.Create<Switch>(deviceDto.Serial);
            var deviceIsExisting = existingSwitches.TryGetValue(deviceDto.Serial, out var existingSwitch);

            device.Enabled = true;
            device.SwitchPortDetail = deviceIsExisting ? existingSwitch.SwitchPortDetail : defaultSwitchPortDetail;
            device.Host = ModelMapper.ToHostDetails(deviceDto, inventoryDto, licensesOverviewDto);
            device.Link = ModelMapper.ToLink(deviceDto.Url);
            device.Location = new Location(deviceDto.NetworkId) { Name = networkName };
            device.Name = ModelMapper.FormatName(deviceDto.Name, ModelMapper.ToMacAddress(deviceDto.MacAddress));

            // A dormant switch does not read fresh port status. It keeps a clone of its previously
            // known ports, or no ports if it was not seen before.
            if (isDormant)
            {
                log?.InfoFormat("Switch Device Id {0} is Dormant, No watches will be created.", device.Id);
                if (deviceIsExisting)
                {
                    var existingPorts = existingSwitch.Ports.Clone();
                    device.Ports.AddRange(existingPorts);
                }
                return device;
            }

            Dictionary<string, SwitchPortStatusDto> portStatusDictionary;

            try
            {
                // ToDictionary throws on a duplicate PortId. That case is logged and replaced by
                // an empty map, so every port then falls back to its previous speed or null.
                portStatusDictionary = deviceSwitchPortStatusDtos.ToDictionary(x => x.PortId);
            }
            catch (Exception ex)
            {
                log?.ErrorFormat("Failed to build device port map on Switch {0} :{1}", deviceDto.Serial, ex.Message);
                portStatusDictionary = new Dictionary<string, SwitchPortStatusDto>();
            }

            // CreateSwitchPorts returns a lazy sequence, so its per-port work runs during AddRange
            // inside this try. Any failure is logged and the switch is still returned, possibly
            // with only some of its ports added.
            try
            {
                var uplinkPortId = DetermineUplinkPort(ports, deviceSwitchPortStatusDtos, portStatusDictionary);

                // The port's serial is taken from device.Host.Serial, which ToHostDetails copied
                // from the DTO serial. existingPortLookup is keyed by that serial and the port id.
                var swPorts = CreateSwitchPorts(ports, existingPortLookup, uplinkPortId, portStatusDictionary, device.Host.Serial, existingSwitch, defaultSwitchPortDetail);

                device.Ports.AddRange(swPorts);
            }
            catch (Exception ex)
            {
                log?.ErrorFormat("Failed to add ports to Switch {0}: {1}", deviceDto.Serial, ex.Message);
            }

            return device;
        }

        /// <summary>
        /// Returns no ports when port detail is off: for a known switch that is its own stored
        /// flag, for a new switch it is the default. Otherwise it yields one Port per
        /// MerakiSwitchPort, in input order.
        /// </summary>
        private static IEnumerable<Port> CreateSwitchPorts(List<MerakiSwitchPort> ports, Dictionary<(string DeviceSerial, string PortId), Port> existingPortLookup, string uplinkPortId, Dictionary<string, SwitchPortStatusDto> portStatusDictionary, string deviceSerial, Switch existingSwitch, bool defaultSwitchPortDetail)
        {
            if (existingSwitch == null && !defaultSwitchPortDetail || 
                existingSwitch != null && ! existingSwitch.SwitchPortDetail)
            {
                return new List<Port>();
            }

            return ports.Select((p, idx) => {
                // Index is 1-based position in the ports list, so the third entry gets 3. IsUplink
                // is true only for the id chosen by DetermineUplinkPort; when that is null, no
                // port is marked.
                var swPort = new Port(p.PortId)
                {
                    Name = p.Name,
                    Index = idx + 1,
                    IsUplink = p.PortId == uplinkPortId
                };

                // A fresh speed is used only for a port reported "Connected" (exact,
                // case-sensitive) whose speed text SpeedParser accepts. The same value is set for
                // both directions.
                if (portStatusDictionary.TryGetValue(p.PortId, out var portDto)
                    && portDto.Status == "Connected"
                    && SpeedParser.TryParseSpeed(portDto.Speed, out var parsedSpeed))
                {
                    swPort.Speed.Up = parsedSpeed;
                    swPort.Speed.Down = parsedSpeed;
                }
                else if (existingPortLookup.TryGetValue((deviceSerial, p.PortId), out var existingPort))
                {
                    // A disconnected or unparsable port keeps the speed recorded for the same
                    // serial and port id in the previous discovery.
                    swPort.Speed.Up = existingPort.Speed.Up;
                    swPort.Speed.Down = existingPort.Speed.Down;
                }
                else
                {
                    // With no status and no history, the speed is explicitly left unknown.
                    swPort.Speed.Up = null;
                    swPort.Speed.Down = null;
                }

                return swPort;
            });
        }

        /// <summary>
        /// Missing port or status lists for a serial become empty lists, so ToSwitch never receives
        /// null for them. Networks qualify when any product type contains "switch", ignoring case.
        /// </summary>
        public IList<Switch> ToSwitches(DiscoveryData data, Dictionary<(string DeviceSerial, string PortId), Port> existingPortLookup, Dictionary<string, Switch> existingSwitches, bool defaultSwitchPortDetail)
        {
            var networkMapping = ModelMapper.ToNetworkMappingPartialMatch(data.Networks, "switch");
            var inventoryMapping = ModelMapper.ToInventoryMapping(data.Inventory);

            return data.Devices
                .Where(device =>
                    device.IsSwitch)
                .Distinct(ModelMapper.deviceComparer)
                .Select(device => this.ToSwitch(
                    device,
                    data.IsDormant(device.Serial),
                    networkMapping,
                    inventoryMapping.TryGetValue(device.Serial, out var inventory) ? inventory : null,
                    data.LicensesOverview,
                    data.SwitchPorts.TryGetValue(device.Serial, out var ports) ? ports : new List<MerakiSwitchPort>(),
                    data.SwitchPortStatuses.TryGetValue(device.Serial, out var portsStatus) ? portsStatus : new List<SwitchPortStatusDto>(),
                    existingPortLookup,
                    existingSwitches,
                    defaultSwitchPortDetail
                    ))
                .Where(device => device != null)
                .ToList();
        }

        /// <summary>
        /// Same shape as the other device mappers: null checks, a null return for networks not in
        /// the wireless map, and MAC text used as the name fallback.
        /// </summary>
        public WirelessAccessPoint ToWirelessAccessPoint(DeviceDto deviceDto, IReadOnlyDictionary<string, string> networkMapping, InventoryDto inventoryDto, LicensesOverviewDto licensesOverviewDto)
        {
            if (deviceDto == null)
            {
                throw new ArgumentNullException(nameof(deviceDto));
            }

            if (networkMapping == null)
            {
                throw new ArgumentNullException(nameof(networkMapping));
            }

            if (inventoryDto == null)
            {
                throw new ArgumentNullException(nameof(inventoryDto));
            }

            if (networkMapping.TryGetValue(deviceDto.NetworkId, out var networkName) == false)
            {
                return null;
            }

            var device = this.deviceFactory.Create<WirelessAccessPoint>(deviceDto.Serial);
            device.Enabled = true;
            device.Host = ModelMapper.ToHostDetails(deviceDto, inventoryDto, licensesOverviewDto);
            device.Link = ModelMapper.ToLink(deviceDto.Url);
            device.Location = new Location(deviceDto.NetworkId) { Name = networkName };
            device.MacAddress = ModelMapper.ToMacAddress(deviceDto.MacAddress);
            device.Name = ModelMapper.FormatName(deviceDto.Name, device.MacAddress);

            return device;
        }

        /// <summary>
        /// Spaces in network ids become underscores. For networks "HQ 1" and "Branch", the id is
        /// "HQ_1-Branch" and the name "HQ_1_to_Branch". TryParseTunnelApiId splits that id back on
        /// the hyphen into two parts.
        /// </summary>
        public Tunnel ToTunnel(TunnelStatusDto fromTunnel, TunnelStatusDto toTunnel, TunnelReachability status)
        {
            if (fromTunnel == null)
            {
                throw new ArgumentNullException(nameof(fromTunnel));
            }

            if (toTunnel == null)
            {
                throw new ArgumentNullException(nameof(toTunnel));
            }

            var from = GetTunnelIdentifier(fromTunnel.NetworkId);
            var to = GetTunnelIdentifier(toTunnel.NetworkId);
            var apiId = $"{from}-{to}";
            var name = $"{from}_to_{to}";

            return new Tunnel(apiId)
            {
                Name = name,
                Status = status == TunnelReachability.Reachable ? Network.TunnelStatus.Reachable : Network.TunnelStatus.Unreachable,
                DestinationId = toTunnel.DeviceSerial
            };
        }

        /// <summary>
        /// The id has four hyphen-separated parts: network from, sender uplink, network to,
        /// receiver uplink. TryParsePerformanceMosApiId expects exactly that layout. Tests poll
        /// every five minutes.
        /// </summary>
        public static PerformanceTest ToTunnelPerformanceTest(string networkFrom, string networkTo, LossPercentageSummaryDto summary)
        {
            if (summary == null)
            {
                throw new ArgumentNullException(nameof(summary));
            }

            return new PerformanceTest($"{networkFrom}-{summary.SenderUplink}-{networkTo}-{summary.ReceiverUplink}")
            {
                From = summary.SenderUplink,
                PollInterval = TimeSpan.FromMinutes(5),
                To = summary.ReceiverUplink,
                Type = PerformanceTestType.TunnelMos
            };
        }

        /// <summary>
        /// Maps only networks whose product types include exactly "wireless", with devices selected
        /// by the DTO's IsWirelessAccessPointDevice flag.
        /// </summary>
        public IList<WirelessAccessPoint> ToWirelessAccessPoints(DiscoveryData data)
        {
            var networkMapping = ModelMapper.ToNetworkMappingExactMatch(data.Networks, "wireless");
            var inventoryMapping = ModelMapper.ToInventoryMapping(data.Inventory);

            return data.Devices
                .Where(device =>
                    device.IsWirelessAccessPointDevice)
                .Distinct(ModelMapper.deviceComparer)
                .Select(device => this.ToWirelessAccessPoint(device, networkMapping, inventoryMapping.TryGetValue(device.Serial, out var inventory) ? inventory : null, data.LicensesOverview))
                .Where(device => device != null)
                .ToList();
        }

        public static PerformanceTest ToUplinkPerformanceTest(Device device, NetworkInterface networkInterface, UplinkLossAndLatencyDto lossAndLatency)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (networkInterface == null)
            {
                throw new ArgumentNullException(nameof(networkInterface));
            }

            if (lossAndLatency == null)
            {
                throw new ArgumentNullException(nameof(lossAndLatency));
            }

            return new PerformanceTest($"{lossAndLatency.Uplink}-{lossAndLatency.IP}")
            {
                From = $"{device.Name}-{lossAndLatency.Uplink}",
                FromHost = networkInterface.Address,
                Link = null,
                Name = $"Uplink test to {lossAndLatency.IP}",
                PollInterval = TimeSpan.FromMinutes(1),
                To = "",
                ToHost = lossAndLatency.IP,
                Type = PerformanceTestType.Uplink
            };
        }

        /// <summary>
        /// Accepts only ids that split into exactly two hyphen-separated parts; empty parts are not
        /// rejected here. On failure both outputs are null.
        /// </summary>
        public static bool TryParseUplinkPerformanceTestApiId(string apiId, out string uplink, out string ip)
        {
            var segments = apiId.Split(new[] { '-' });

            if (segments.Length != 2)
            {
                uplink = null;
                ip = null;
                return false;
            }

            uplink = segments[0];
            ip = segments[1];

            return true;
        }

        /// <summary>
        /// Both outputs are null on failure. Null or empty input, a count other than two parts, or
        /// an empty part all return false, so "a-" and "a-b-c" are rejected.
        /// </summary>
        public static bool TryParseTunnelApiId(string apiId, out string networkFrom, out string networkTo)
        {
            networkFrom = null;
            networkTo = null;

            if (string.IsNullOrEmpty(apiId))
            {
                return false;
            }

            var segments = apiId.Split(new[] { '-' });

            if (segments.Length != 2 || segments[0].Length == 0 || segments[1].Length == 0)
            {
                return false;
            }

            networkFrom = segments[0];
            networkTo = segments[1];

            return true;
        }

        /// <summary>
        /// Outputs are reset to empty strings, not null, before any check, so callers see empty
        /// values on failure. Success needs exactly four non-empty hyphen-separated parts.
        /// </summary>
        public static bool TryParsePerformanceMosApiId(string apiId, out string networkFrom, out string linkFrom, out string networkTo, out string linkTo)
        {
            networkFrom = string.Empty;
            networkTo = string.Empty;
            linkFrom = string.Empty;
            linkTo = string.Empty;

            if (string.IsNullOrEmpty(apiId))
            {
                return false;
            }

            var segments = apiId.Split(new[] { '-' });

            if (segments.Length != 4 || segments[0].Length == 0 || segments[1].Length == 0 || segments[2].Length == 0 || segments[3].Length == 0)
            {
                return false;
            }

            networkFrom = segments[0];
            linkFrom = segments[1];
            networkTo = segments[2];
            linkTo = segments[3];
            return true;
        }

        /// <summary>
        /// Uses the current culture's lowercase rules; "Cellular 1" becomes "cellular1".
        /// </summary>
        public static string GetInterfaceKey(string interfaceName)
        {
            return interfaceName.Replace(" ", string.Empty).ToLower();
        }

        private static bool CouldHaveDevicesOfType(NetworkDto network, string productType)
        {
            // Requires a non-empty network id, and product types containing productType as an
            // exact element. A null product types list counts as no match.
            return (string.IsNullOrEmpty(network.Id) == false) && (network.ProductTypes?.Contains(productType) == true);
        }
        private static bool CouldHaveDevicesContainingTypeSubstring(NetworkDto network, string productType)
        {
            // Both sides are lowercased before the substring test, so "Switch" matches a product
            // type such as "switchStack" as well as "switch".
            string compareTo = productType.ToLower();
            return (string.IsNullOrEmpty(network.Id) == false) && (network.ProductTypes?.Any((string type) => type.ToLower().Contains(compareTo)) ?? false);

        }

        /// <summary>
        /// Returns the port id of the switch uplink, or null when none qualifies.
        /// </summary>
        private static string DetermineUplinkPort(List<MerakiSwitchPort> ports, List<SwitchPortStatusDto> deviceSwitchPortsStatusDtos, Dictionary<string, SwitchPortStatusDto> portStatusDictionary)
        {
            // Prefer an uplink port that is enabled and connected, lowest index first.
            var uplinkPortDto =
                deviceSwitchPortsStatusDtos
                    .Where(x => x.IsUplink)
                    .Select((port, idx) => new { Port = port, Index = idx })
                    .OrderByDescending(x => x.Port.Enabled)
                    .ThenByDescending(x => x.Port.Status == "Connected")
                    .ThenBy(x => x.Index)
                    .FirstOrDefault()?.Port;

            // Any port flagged as an uplink is returned here, even when it is disabled and
            // disconnected.
            if (uplinkPortDto != null)
            {
                return uplinkPortDto.PortId;
            }

            // Otherwise fall back to the first enabled, connected trunk port.
            var uplinkPort = ports.Find(p => {
                // The fallback requires the configured type to be exactly "trunk" and a status
                // entry for the port. Ports missing from the status map can never be chosen.
                if (p.Type != "trunk")
                {
                    return false;
                }

                if (!portStatusDictionary.TryGetValue(p.PortId, out var status))
                {
                    return false;
                }

                // The first qualifying port in configuration order wins.
                return status.Enabled && status.Status == "Connected";
            });

            return uplinkPort?.PortId;
        }

        private static string FormatName(string name, string macAddress)
        {
            // A null, empty or whitespace name falls back to the colon-separated MAC; other names
            // are trimmed.
            return string.IsNullOrWhiteSpace(name) ? macAddress : name.Trim();
        }

        private static int GetInterfaceIndex(DeviceUplinkDto uplink)
        {
            // Concatenates every digit in the name, so "WAN 2" gives 2 and "Cellular" gives 0.
            var digits = new string(uplink.Interface.Where(char.IsDigit).ToArray());

            return digits.Length > 0 ? int.Parse(digits) : 0;
        }

        private static string GetTunnelIdentifier(string vpnPeer)
        {
            // Only spaces are replaced; a hyphen in a network id stays and becomes part of the
            // hyphen-joined tunnel id.
            return vpnPeer.Replace(" ", "_");
        }

        private static long? ToBitsPerSecond(long? kilobitsPerSecond)
        {
            const long Multiplier = 1000;

            // A null input stays null through lifted multiplication; 1000 converts kilobits to
            // bits.
            return kilobitsPerSecond * Multiplier;
        }

        private static HostDetails ToHostDetails(DeviceDto deviceDto, InventoryDto inventoryDto, LicensesOverviewDto licensesOverviewDto)
        {
            var dtoHost = new HostDetails();
            dtoHost.Description = string.Empty;
            dtoHost.IP = deviceDto?.LanIp ?? string.Empty;
            // The organisation-wide licenses overview takes priority; the per-device inventory is
            // used only when no overview was supplied.
            dtoHost.Licenses = (licensesOverviewDto is not null ? ToLicenses(licensesOverviewDto) : ToLicenses(inventoryDto));
            dtoHost.Model = deviceDto?.Model;
            // A blank name falls back to the MAC with colon separators, matching FormatName.
            dtoHost.Name = !string.IsNullOrEmpty(deviceDto?.Name) ? deviceDto.Name.Trim() : deviceDto?.MacAddress.ToString(':');
            dtoHost.Serial = deviceDto?.Serial;
            // Always a one-element list, whose entry is null when the firmware is unknown.
            dtoHost.Versions = new List<string> { deviceDto?.Firmware };

            return dtoHost;
        }

        /// <summary>
        /// Inventory entries without a network id are dropped, so those serials get no inventory in
        /// the batch methods. Duplicate serials among the kept entries make ToDictionary throw.
        /// </summary>
        private static IReadOnlyDictionary<string, InventoryDto> ToInventoryMapping(IEnumerable<InventoryDto> inventory)
        {
            return inventory
                .Where(item => string.IsNullOrEmpty(item.NetworkId) == false)
                .ToDictionary(item => item.Serial, item => item);
        }

        private static List<License> ToLicenses(LicensesOverviewDto licensesOverviewDto)
        {
            if (licensesOverviewDto is null)
            {
                return new List<License>();
            }

            var license = new License
            {
                ExpiryDate = licensesOverviewDto.ExpirationDate,
                Name = licensesOverviewDto.ExpirationDate is not null ? null : licensesOverviewDto.ExpirationDateString,
                State = licensesOverviewDto.IsLicenseValid ? LicenseState.Active : LicenseState.Expired,
                Type = LicenseType.CoTermSubscription,
            };
            return new List<License> { license };
        }

        private static List<License> ToLicenses(InventoryDto inventoryDto)
        {
            if (inventoryDto is null)
            {
                return new List<License>();
            }

            var license = inventoryDto.LicenseExpirationDate.HasValue ?
                new License
                {
                    ExpiryDate = inventoryDto.LicenseExpirationDate,
                    Name = null,
                    State = inventoryDto.LicenseExpirationDate > DateTime.UtcNow ? LicenseState.Active : LicenseState.Expired,
                    Type = LicenseType.Subscription
                } :
                new License
                {
                    ExpiryDate = null,
                    Name = null,
                    State = LicenseState.Unknown,
                    Type = LicenseType.Subscription
                };

            return new List<License> { license };
        }

        private static Uri ToLink(string url)
        {
            try
            {
                // Only absolute URIs are accepted; a relative or malformed URL makes the
                // constructor throw, and the catch turns that into null.
                return string.IsNullOrEmpty(url) == false ? new Uri(url, UriKind.Absolute) : null;
            }
            catch
            {
                return null;
            }
        }

        private static string ToMacAddress(System.Net.NetworkInformation.PhysicalAddress macAddress)
        {
            return macAddress.ToString(':');
        }

        private static NetworkInterfaceStatus ToNetworkInterfaceStatus(string status, bool readyAsDormant)
        {
            // Trimmed and lowercased first, so " Active " maps to Up. A "ready" uplink falls
            // through to the Up return below unless readyAsDormant is set, and unrecognised text
            // maps to Unknown.
            switch (status.Trim().ToLower())
            {
                case "unknown": return NetworkInterfaceStatus.Unknown;
                case "not connected": return NetworkInterfaceStatus.NotConnected;
                case "down": case "failed": return NetworkInterfaceStatus.Down;
                case "ready": if (readyAsDormant) return NetworkInterfaceStatus.Dormant; break;
                case "active": return NetworkInterfaceStatus.Up;
                default: return NetworkInterfaceStatus.Unknown;
            }

            return NetworkInterfaceStatus.Up;
        }

        private static NetworkInterfaceStatus ToNetworkInterfaceCellularStatus(string status)
        {
            // Cellular gateway uplinks use a narrower mapping: "ready" means not connected, and
            // anything other than "active" or "ready" counts as Down.
            switch (status.Trim().ToLower())
            {
                case "active": return NetworkInterfaceStatus.Up;
                case "ready": return NetworkInterfaceStatus.NotConnected;
            }

            return NetworkInterfaceStatus.Down;
        }

        private static IReadOnlyDictionary<string, string> ToNetworkMappingExactMatch(IEnumerable<NetworkDto> networks, string productType)
        {
            // Duplicate network ids among the matching networks make ToDictionary throw.
            return networks
                .Where(network => CouldHaveDevicesOfType(network, productType))
                .ToDictionary(network => network.Id, network => network.Name);
        }

        private static IReadOnlyDictionary<string, string> ToNetworkMappingPartialMatch(IEnumerable<NetworkDto> networks, string productType)
        {
            return networks
                .Where(network => CouldHaveDevicesContainingTypeSubstring(network, productType))
                .ToDictionary(network => network.Id, network => network.Name);
        }

        /// <summary>
        /// Two DTOs are equal when their serials match ignoring case; the batch methods' Distinct
        /// keeps the first of each.
        /// </summary>
        private static readonly IEqualityComparer<DeviceDto> deviceComparer =
            new GenericEqualityComparer<DeviceDto>((a, b) => string.Equals(a.Serial, b.Serial, StringComparison.OrdinalIgnoreCase));
    }
}
