/*
 * Builds a fresh controller model for one organization from a single bulk fetch, then fills it
 * category by category. DiscoverAsync records each existing switch's port-detail setting, asks the
 * client for data shaped by the controller's auto-discover options, and maps the organization to a
 * new Controller. Each Add method either maps freshly fetched devices or clones the previous
 * children when its option is off or its data is missing, and most of them then apply the optional
 * id filter. Finally the current controller's settings and the watches of matching devices are
 * copied onto the new controller, which is returned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Ralnovex.Driver.Attributes;
using Ralnovex.Driver.Discovery;
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using Ralnovex.Driver.Network;
using Ralnovex.Driver.Samples;

namespace Ralnovex.Driver.Meraki.SdWan
{
    internal sealed class Discovery : Ralnovex.Driver.Discovery.Discovery
    {
        /// <summary>
        /// Read once, when the type is initialized, from the default declared on
        /// Controller.BandwidthDiscoveryInterval.
        /// </summary>
        public static readonly TimeSpan DefaultCacheExpiry = GetDefaultBandwidthDiscoveryInterval();

        private readonly IApiClient client;
        private readonly Controller current;
        /// <summary>
        /// Case-insensitive set of device ids to keep; null means no filtering.
        /// </summary>
        private readonly HashSet<string> filter;
        private readonly ModelMapper modelMapper;
        private readonly string organizationId;

        /// <summary>
        /// The filter is parsed once here, so later edits to current.Filter do not affect this
        /// instance.
        /// </summary>
        public Discovery(Controller current, IApiClient apiClient)
            : base(current.Name)
        {
            this.current = current;
            client = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
            organizationId = current.OrganizationId;
            modelMapper = new ModelMapper(log);
            filter = CreateFilter(this.current.Filter);
        }
        
        protected override async Task<IDevice> DiscoverAsync(System.Threading.CancellationToken cancellationToken)
        {
            // Keyed by switch id; Add throws if two existing switches share an id.
            Dictionary<string, bool> switchesIncludePortDetail = new Dictionary<string, bool>
            {
            };
            //Retrieve the inclide port detail attribute setting from the existing switches.
            foreach (Switch existingSwitche in current.Children.OfType<Switch>())
            {
                log.DebugFormat("Switch {0} has switch port detail setting {1}", existingSwitche.Id, existingSwitche.SwitchPortDetail);
                switchesIncludePortDetail.Add(existingSwitche.Id, existingSwitche.SwitchPortDetail);
            }
            // The first flag is true for bearer watches Enabled or UplinksAndPerformanceTests, the
            // second only for UplinksAndPerformanceTests; the switch and cellular flags are true
            // for any non-zero option, and the port-detail flag only for EnabledWithPortDetail.
            DiscoveryData data = await client.GetDiscoveryDataAsync(
                current.AutoDiscoverBearerWatches == PollingMethod.Enabled || current.AutoDiscoverBearerWatches == PollingMethod.UplinksAndPerformanceTests,
                current.AutoDiscoverBearerWatches == PollingMethod.UplinksAndPerformanceTests,
                current.AutoDiscoverSwitches != 0,
                current.AutoDiscoverSwitches == AutoDiscoverSwitchesOptions.EnabledWithPortDetail,
                current.AutoDiscoverCellular != 0,
                current.IncludeTunnels,
                current.IncludePerformanceTests,
                current.Name,
                current.OrganizationName,
                cancellationToken,
                switchesIncludePortDetail
            );

            Controller controller = modelMapper.ToController(data.Organization.Id, data.Organization.Name, data.Organization.Url);           
            
            
            // Each Add method appends its category to controller.Children, and CopyConfiguration
            // has to run after all of them so it finds every new device when carrying over
            // watches.
            AddSdWanDevicesAsync(controller, data);
            AddSwitches(controller, data);
            AddWirelessAccessPoints(controller, data);
            AddCellularGateways(controller, data);
            AddCameras(controller, data);
            AddSensors(controller, data);

            CopyConfiguration(current, controller);

            return controller;
        }

        /// <summary>
        /// Fallback used when a category's data is absent: adds clones of the current children in
        /// that category, without applying the id filter.
        /// </summary>
        private void CloneDevices(DeviceCategory deviceCategory, Controller controller)
        {
            IEnumerable<IDevice> clonedDevices = Clone.Device(current.Children, deviceCategory);
            controller.Children.Add(clonedDevices);
        }

        private static void CopyConfiguration(Controller from, Controller to)
        {
            to.ApiKey = from.ApiKey;
            to.ApiUri = from.ApiUri;
            to.AutoDiscoverBearerWatches = from.AutoDiscoverBearerWatches;
            to.AutoDiscoverTunnelWatches = from.AutoDiscoverTunnelWatches;
            to.BandwidthDiscoveryInterval = from.BandwidthDiscoveryInterval;
            to.CreateLocations = from.CreateLocations;
            to.IgnoreCertificateErrors = from.IgnoreCertificateErrors;
            to.OrganizationId = from.OrganizationId;
            to.ShowLinks = from.ShowLinks;
            to.Policy = from.Policy;
            to.Thumbprint = from.Thumbprint;
            to.ReadyAsDormant = from.ReadyAsDormant;
            to.ExcludeWifiTraffic = from.ExcludeWifiTraffic;
            to.ExcludeSwitchTrafficAndErrors = from.ExcludeSwitchTrafficAndErrors;
            to.ExcludeWifiClientCount = from.ExcludeWifiClientCount;
            to.Filter = from.Filter;
            to.AutoDiscoverSwitches = from.AutoDiscoverSwitches;
            to.AutoDiscoverWiFi = from.AutoDiscoverWiFi;
            to.AutoDiscoverCellular = from.AutoDiscoverCellular;
            to.AutoDiscoverCameras = from.AutoDiscoverCameras;
            to.AutoDiscoverSensors = from.AutoDiscoverSensors;

            // A new device gets the old watches appended only when it is pollable and a pollable
            // device with the same id existed before; devices without a predecessor keep only what
            // mapping gave them.
            foreach (IDevice device in to.Children.OfType<IDevice>())
            {
                if (device is IPollable discovered &&
                    from.Children.TryGetValue(device.Id, out IDevice existingDevice) &&
                    existingDevice is IPollable existing)
                {
                    discovered.Watches.AddRange(existing.Watches);
                }
            }
        }

        private static HashSet<string> CreateFilter(string filter)
        {
            // Null or empty switches filtering off; entries such as "A, B" are trimmed before
            // matching.
            if (string.IsNullOrEmpty(filter))
            {
                return null;
            }

            // Example: " a, B ,c" gives {"a", "B", "c"}, and because matching ignores case the id
            // "b" passes. If building the set throws, a warning is logged and filtering is turned
            // off.
            try
            {
                return new HashSet<string>(
                    filter.Split(',').Select(entry => entry.Trim()),
                    StringComparer.OrdinalIgnoreCase
                );
            }
            catch (Exception)
            {
                log.WarnFormat("Invalid filter: {0}", filter);
                return null;
            }
        }

        /// <summary>
        /// With no filter the input sequence itself is returned; otherwise the result is a lazy
        /// Where, which is why callers follow it with ToList.
        /// </summary>
        private IEnumerable<T> Filter<T>(IEnumerable<T> devices)
            where T : IDevice
        {
            if (filter == null)
            {
                return devices;
            }

            return devices.Where(device => filter.Contains(device.Id));
        }
        
        /// <summary>
        /// Falls back to one day when the property or its DefaultValue attribute cannot be found;
        /// otherwise the attribute value is unboxed as a TimeSpan.
        /// </summary>
        private static TimeSpan GetDefaultBandwidthDiscoveryInterval()
        {
            PropertyInfo propertyInfo = typeof(Controller).GetProperty(nameof(Controller.BandwidthDiscoveryInterval), BindingFlags.Instance | BindingFlags.Public);

            if (propertyInfo == null)
            {
                return TimeSpan.FromDays(1);
            }

            System.ComponentModel.DefaultValueAttribute attribute = propertyInfo.GetCustomAttribute<System.ComponentModel.DefaultValueAttribute>();

            if (attribute == null)
            {
                return TimeSpan.FromDays(1);
            }

            return (TimeSpan)attribute.Value;
        }

        /// <summary>
        /// Unlike the other categories, cameras and sensors have no missing-data fallback and skip
        /// the id filter: with the option Enabled they are mapped from the data using the device
        /// predicate, otherwise the previous ones are cloned.
        /// </summary>
        private void AddCameras(Controller controller, DiscoveryData data)
        {
            List<Camera> existingCameras = current.Children.OfType<Camera>().ToList();

            IList<Camera> cameras = current.AutoDiscoverCameras == AutoDiscoverCameraOptions.Enabled
                ? modelMapper.ToIoTDevices<Camera>(data, "camera", (DeviceDto device) => device.IsCamera)
                : Clone.Device(existingCameras);
            
            controller.Children.Add(cameras);
        }

        /// <summary>
        /// Same pattern as AddCameras, using the sensor predicate and the sensor option.
        /// </summary>
        private void AddSensors(Controller controller, DiscoveryData data)
        {
            List<Sensor> existingSensors = current.Children.OfType<Sensor>().ToList();
            
            IList<Sensor> sensors = current.AutoDiscoverSensors == AutoDiscoverSensorsOptions.Enabled
                ? modelMapper.ToIoTDevices<Sensor>(data, "sensor", (DeviceDto device) => device.IsSensor)
                : Clone.Device(existingSensors);
            
            controller.Children.Add(sensors);
        }

        private void AddCellularGateways(Controller controller, DiscoveryData data)
        {
            // Without a status map no interfaces can be built, so the previous cellular devices
            // are carried over unchanged.
            if (data.CellularGatewayStatuses == null)
            {
                log.WarnFormat("Skipping cellular discovery for {0}", organizationId);
                CloneDevices(DeviceCategory.Cellular, controller);
                return;
            }

            List<CellularGateway> existingCellularGateways = current.Children.OfType<CellularGateway>().ToList();
            
            // Both enabled options map gateways from the data; any other value clones the previous
            // ones. In either case the id filter is applied next.
            IList<CellularGateway> cellularGateways = current.AutoDiscoverCellular == AutoDiscoverCellularOptions.Enabled || 
                                                      current.AutoDiscoverCellular == AutoDiscoverCellularOptions.EnabledWithCellularClarity
                ? modelMapper.ToCellularGateways(current, data)
                : Clone.Device<CellularGateway>(existingCellularGateways);

            cellularGateways = Filter(cellularGateways).ToList();
            
            foreach (CellularGateway cellularGateway in cellularGateways)
            {
                // A gateway with no status entry gets no interfaces. A dormant gateway receives
                // copies of its previous interfaces, if it existed before, rather than fresh ones.
                // An active gateway gets one interface built from the uplink whose Interface is
                // "cellular" (case-insensitive), plus a SIM built from that uplink's ICCID.
                if (data.CellularGatewayStatuses.TryGetValue(cellularGateway.Id, out CellularGatewayStatusDto status))
                {                    
                    if (data.IsDormant(cellularGateway.Id))
                    {
                        log.InfoFormat("Cellular Device Id {0} - {1} is Dormant, No watches will be created.", cellularGateway.Id, 
                            cellularGateway.Name);
                        current.Children.TryGetValue(cellularGateway.Id, out CellularGateway existing);
                        if (existing != null)
                        {
                            NetworkInterfaceCollection devicesInterfaces = existing.Interfaces.Clone(true);
                            cellularGateway.Interfaces.AddRange(devicesInterfaces);
                        }
                    }
                    else
                    {
                        CellularUplinkDto cellularUplink = status.Uplinks.Find(uplink => uplink.Interface.Equals("cellular", StringComparison.OrdinalIgnoreCase));
                        if (cellularUplink != null)
                        {                        
                            NetworkInterface networkInterface = modelMapper.ToNetworkInterface(cellularUplink);
                            cellularGateway.Interfaces.Add(networkInterface);

                            cellularGateway.CellularDetails.Sims.Add(new Sim(cellularUplink.Iccid));
                        }                    
                    }
                }
            }

            controller.Children.Add(cellularGateways);
        }

        /// <summary>
        /// Builds appliance devices in layers (interfaces, then tunnels, then tunnel performance
        /// tests), and each layer falls back to cloning previous data when its input is missing or
        /// turned off.
        /// </summary>
        private void AddSdWanDevicesAsync(Controller controller, DiscoveryData data)
        {
            if (data.Uplinks == null)
            {
                log.WarnFormat("Skipping uplink discovery for {0}", organizationId);
                CloneDevices(DeviceCategory.Network, controller);
                return;
            }
            
            IList<Device> devices = modelMapper.ToDevices(data);
            devices = Filter(devices).ToList<Device>();

            // Devices are added to the controller before their interfaces and tunnels are set; the
            // later steps fill in the same device objects.
            controller.Children.Add(devices);
            
            SetNetworkInterfaces(devices, data);

            // When tunnels are excluded or were not fetched, the previous tunnels are cloned onto
            // the new devices and no tunnel performance tests are handled here.
            if (current.IncludeTunnels == false || data.Tunnels == null)
            {
                Clone.Tunnels(current, devices);
                return;
            }

            bool change = SetTunnels(devices, data);

            // Fresh tunnel tests are mapped only when SetTunnels produced a tunnel, tests are
            // included and statistics exist; in every other case the previous performance tests
            // are cloned.
            if (change && current.IncludePerformanceTests && data.TunnelStatistics != null)
            {
                SetTunnelPerformanceTests(devices, data);
                return;
            }

            Clone.PerformanceTests(current, devices);
        }

        private void AddSwitches(Controller controller, DiscoveryData data)
        {
            // Both port maps are needed to build switches, so if either is missing the previous
            // switches are kept instead.
            if (data.SwitchPorts == null || data.SwitchPortStatuses == null)
            {
                log.WarnFormat("Skipping switch discovery for {0}", organizationId);
                CloneDevices(DeviceCategory.Switch, controller);
                return;
            }

            List<Switch> existingSwitches = current.Children.OfType<Switch>().ToList();

            // Lookups from the previous switches let the mapper reuse ports by (serial, port id)
            // and switches by serial. Add throws if two previous switches share a serial or one
            // switch repeats a port id.
            Dictionary<(string, string), Port> existingPorts = new Dictionary<(string, string), Port>();
            Dictionary<string, Switch> switchPerSerial = new Dictionary<string, Switch>();

            foreach (Switch existingSwitch in existingSwitches)
            {
                foreach (Port port in existingSwitch.Ports)
                {
                    existingPorts.Add((existingSwitch.Host.Serial, port.Id), port);
                }

                switchPerSerial.Add(existingSwitch.Host.Serial, existingSwitch);                
            }
            
            IList<Switch> switches;

            // Zero is the same test that cleared the switch flag in the fetch, so the previous
            // switches are cloned; otherwise the port-detail option decides how ports are mapped.
            if (current.AutoDiscoverSwitches == 0)
            {
                switches = Clone.Device(existingSwitches);
            }
            else
            {
                switches = modelMapper.ToSwitches(data, existingPorts, switchPerSerial,
                    current.AutoDiscoverSwitches == AutoDiscoverSwitchesOptions.EnabledWithPortDetail);
            }

            switches = Filter(switches).ToList<Switch>();
            controller.Children.Add(switches);
        }

        /// <summary>
        /// There is no missing-data fallback here: with WiFi Enabled access points are mapped from
        /// the data, otherwise the previous ones are cloned, and the filter applies in both cases.
        /// </summary>
        private void AddWirelessAccessPoints(Controller controller, DiscoveryData data)
        {
          
            List<WirelessAccessPoint> existingAccessPoints = current.Children.OfType<WirelessAccessPoint>().ToList();

            IList<WirelessAccessPoint> accessPoints = current.AutoDiscoverWiFi == AutoDiscoverWiFiOptions.Enabled
                ? modelMapper.ToWirelessAccessPoints(data)
                : Clone.Device(existingAccessPoints);
            
            accessPoints = Filter(accessPoints).ToList<WirelessAccessPoint>();
            controller.Children.Add(accessPoints);
            
        }

        private void SetNetworkInterfaces(IEnumerable<Device> devices, DiscoveryData data)
        {
            foreach (Device device in devices)
            {
                // Devices without an uplink entry get no interfaces at all.
                if (data.Uplinks.TryGetValue(device.Id, out Ralnovex.Driver.Meraki.Api.v1.Dto.OrganizationDeviceUplinkDto uplink))
                {
                    // A dormant device gets copies of its previous interfaces, if it existed
                    // before, so no new interfaces or tests are built for it.
                    if (data.IsDormant(device.Id))
                    {
                        log.InfoFormat("Device Id {0} - {1} is Dormant, No watches will be created.", device.Id, device.Name);
                        current.Children.TryGetValue(device.Id, out Device existing);
                        
                        if (existing != null)
                        {
                            NetworkInterfaceCollection devicesInterfaces = existing.Interfaces.Clone(true);
                            device.Interfaces.AddRange(devicesInterfaces);
                        }
                    }
                    else
                    {
                        // Bandwidth settings are looked up by the device's location id, not its
                        // device id; without them an active device gets no interfaces. isApiPolled
                        // follows the same rule as the first fetch flag, and uplinks for which the
                        // mapper returns null are dropped.
                        if (data.Bandwidths.TryGetValue(device.Location.Id, out Ralnovex.Driver.Meraki.Api.v1.Dto.UplinkSettingsDto bandwidths))
                        {
                            bool isApiPolled = current.AutoDiscoverBearerWatches == PollingMethod.Enabled || current.AutoDiscoverBearerWatches == PollingMethod.UplinksAndPerformanceTests;
                            
                            foreach (NetworkInterface networkInterface in uplink.Uplinks.Select(up => modelMapper.ToNetworkInterface(isApiPolled, up, bandwidths, current.ReadyAsDormant)).Where(networkInterface => networkInterface != null))
                            {
                                device.Interfaces.Add(networkInterface);
                                SetNetworkInterfacePerformanceTests(device, networkInterface, data);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fresh tests are made only when the bearer option is UplinksAndPerformanceTests and loss
        /// data exists: one test per entry keyed by (device id, interface id), and nothing at all
        /// if that pair has no entry. Otherwise the tests are cloned from the interface with the
        /// same id on the previous device with the same id, when both exist.
        /// </summary>
        private void SetNetworkInterfacePerformanceTests(Device device, NetworkInterface networkInterface, DiscoveryData data)
        {
            if (data.UplinkLossAndLatency != null && current.AutoDiscoverBearerWatches == PollingMethod.UplinksAndPerformanceTests)
            {
                if (data.UplinkLossAndLatency.TryGetValue((device.Id, networkInterface.Id), out IReadOnlyList<UplinkLossAndLatencyDto> uplinkPerformanceTest))
                {
                    foreach (UplinkLossAndLatencyDto lossAndLatencyDto in uplinkPerformanceTest)
                    {
                        var performanceTest = ModelMapper.ToUplinkPerformanceTest(device, networkInterface, lossAndLatencyDto);
                        networkInterface.PerformanceTests.Add(performanceTest);
                    }
                }
            }
            else
            {

                if (current.Children.TryGetValue(device.Id, out Device existingDevice) && existingDevice.Interfaces.TryGetValue(networkInterface.Id, out NetworkInterface existingInterface))
                {
                    networkInterface.PerformanceTests.AddRange(existingInterface.PerformanceTests.Clone());
                }
            }
        }

        /// <summary>
        /// Returns true when at least one non-dormant device ended up with tunnels;
        /// AddSdWanDevicesAsync uses this to decide whether to map tunnel tests.
        /// </summary>
        private bool SetTunnels(IEnumerable<Device> devices, DiscoveryData data)
        {
            if (data.Tunnels == null)
            {
                log.Warn("Unable to set tunnels. Devices will be discovered without any new tunnels and performance tests");
                return false;
            }

            bool change = false;

            //all tunnels we discovered, grouped by the id of their organization device
            var tunnelsBySerial = data.Tunnels
                .GroupBy(tunnel => tunnel.DeviceSerial)
                .ToDictionary(group => group.Key, group => group.ToList());

            // Used to resolve the far end of each peer to that network's tunnel status.
            var tunnelsByNetwork = data.Tunnels.ByNetworkId();
            

            foreach (Device device in devices)
            {
                if (tunnelsBySerial.TryGetValue(device.Id, out List<TunnelStatusDto> deviceTunnels))
                {
                    // Dormant devices get copies of their previous tunnels and never set change.
                    if (data.IsDormant(device.Id))
                    {
                        log.InfoFormat("Tunnel Device Id {0} - {1} is Dormant, No watches will be created.", device.Id, device.Name);
                        current.Children.TryGetValue(device.Id, out Device existing);
                        
                        if (existing != null)
                        {
                            TunnelCollection existingTunnels = existing.Tunnels.Clone(true);
                            device.Tunnels.AddRange(existingTunnels);
                        }
                    }
                    else
                    {
                        foreach (var deviceTunnel in deviceTunnels)
                        {
                            foreach (var peer in deviceTunnel.MerakiVpnPeers)
                            {
                                // A peer whose destination cannot be resolved yields no tunnel.
                                TunnelStatusDto destinationTunnel = deviceTunnel.GetTunnelDestination(peer, tunnelsByNetwork);

                                if (destinationTunnel != null)
                                {
                                    // Hub-to-spoke pairs are skipped; other combinations,
                                    // including spoke-to-hub, become tunnels.
                                    if (!(deviceTunnel.VpnMode == TunnelModeStatus.Hub && destinationTunnel.VpnMode == TunnelModeStatus.Spoke))
                                    {
                                        Tunnel mapped = modelMapper.ToTunnel(deviceTunnel, destinationTunnel, peer.Reachability);
                                        device.Tunnels.Add(mapped);
                                    }
                                }
                            }
                        }

                        // Counts the device's whole tunnel collection after the loops, so a single
                        // mapped tunnel on any active device is enough to set change.
                        if (device.Tunnels.Count > 0)
                        {
                            change = true;
                        }
                    }
                }
            }

            return change;
        }

        /// <summary>
        /// Dormant devices are skipped entirely and get no new tests. For every other tunnel, the
        /// id is parsed back into source and destination network ids; the source's statistics entry
        /// and its peer with the destination network id supply loss summaries, one test per
        /// summary.
        /// </summary>
        private static void SetTunnelPerformanceTests(IEnumerable<Device> devices, DiscoveryData data)
        {
            foreach (Device device in devices)
            {
                if (data.IsDormant(device.Id))
                {
                    log.InfoFormat("Device Id {0} - {1} is Dormant, No watches will be created.", device.Id, device.Name);
                    continue;
                }
                foreach (Tunnel tunnel in device.Tunnels)
                {
                    // An id that cannot be parsed, or a source with no statistics entry, adds
                    // nothing.
                    if (ModelMapper.TryParseTunnelApiId(tunnel.Id, out string networkFrom, out string networkTo) && data.TunnelStatistics.TryGetValue(networkFrom, out TunnelStatsDto stats))
                    {
                        MerakiTunnelPeerStatsDto peer = stats.MerakiVpnPeers.Find(mp => mp.NetworkId == networkTo);

                        // A missing peer or a null summary list also leaves the tunnel without
                        // tests.
                        if (peer?.LossPercentageSummary != null)
                        {
                            tunnel.PerformanceTests.AddRange(peer.LossPercentageSummary
                                .Select(summary => ModelMapper.ToTunnelPerformanceTest(networkFrom, networkTo, summary)));
                        }
                    }
                }
            }
        }
    }
}
