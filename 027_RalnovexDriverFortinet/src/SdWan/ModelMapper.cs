/*
 * Converts Fortinet API response DTOs into the driver's model: edge devices, device addresses, WAN
 * interfaces, health-check results, WAN-to-profile maps, device statuses, performance tests,
 * tunnels, CPU, virtual WAN members, system interfaces and IPsec interfaces. Most overloads unwrap
 * the response the same way: they throw on a null DTO, take the first Result, its first Data entry
 * and then Response.Results, and return an empty value when any level is missing. MapTunnels
 * combines several of these outputs: the IPsec dictionary, the device addresses from MapDeviceIp
 * and the device list. With them it resolves each SD-WAN zone gateway to a destination device. The
 * class holds no state apart from its logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Entity = Ralnovex.Driver.Network;
using Ralnovex.Driver.Fortinet.Api.Dto;

namespace Ralnovex.Driver.Fortinet.SdWan
{
    internal static class ModelMapper
    {
        /// <summary>
        /// Matched case-insensitively against the interface Role, so "WAN" and "wan" both qualify.
        /// </summary>
        private const string RoleWan = "wan";

        /// <summary>
        /// Flattens every Data record of every Result into edge devices; a record yields one
        /// device, or one per slave when it lists slaves. Only a null DTO is checked; Result and
        /// each Data are read without null guards.
        /// </summary>
        public static IEnumerable<FortinetEdgeDevice> Map(DevicesResponse dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            var devices = new List<FortinetEdgeDevice>();

            foreach (var device in dto.Result)
            {
                foreach (var record in device.Data)
                {
                    var mappedDevices = MapDevices(record);
                    devices.AddRange(mappedDevices);
                }
            }

            return devices;
        }

        /// <summary>
        /// Reads the first Results entry as key/value pairs and keeps only usable addresses, each
        /// tagged with deviceName. TryFindTunnelDestination matches these against IPsec gateway
        /// IPs.
        /// </summary>
        public static IEnumerable<DeviceAddress> MapDeviceIp(string deviceName, SystemInterfacesResponse dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }
            
            // A null or empty Result gives an empty list instead of an exception; Data itself is
            // read without a null-conditional.
            var result = dto.Result?.FirstOrDefault();
            if (result == null)
            {
                return new List<DeviceAddress>();
            }

            var data = result.Data.FirstOrDefault();
            if (data == null)
            {
                return new List<DeviceAddress>();
            }

            if (data.Response?.Results == null || data.Response.Results.Count == 0)
            {
                return new List<DeviceAddress>();
            }

            // Only the first element of Results is read; any later elements are ignored.
            return data.Response.Results[0]
                .Where(ipAddress => IsValidIpAddress(ipAddress.Value.IpAddress))
                .Select(map => new DeviceAddress { DeviceName = deviceName, IpAddress = map.Value.IpAddress })
                .ToList();
        }

        private static bool IsValidIpAddress(string address)
        {
            return !string.IsNullOrEmpty(address) && address != "0.0.0.0";
        }

        /// <summary>
        /// Returns WAN physical ports only, and only when the response belongs to serialNumber; a
        /// response for another serial yields an empty list.
        /// </summary>
        public static IEnumerable<Entity::NetworkInterface> Map(AvailableInterfacesResponse dto, string serialNumber)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            var result = dto.Result?.FirstOrDefault();
            if (result == null)
            {
                return new List<Entity::NetworkInterface>();
            }

            var data = result.Data.FirstOrDefault();
            if (data == null)
            {
                return new List<Entity::NetworkInterface>();
            }

            // The serial comparison is exact and case-sensitive, so a serial differing only in
            // case also produces no interfaces.
            if (data.Response?.Results == null || data.Response.Results.Count == 0 || data.Response.Serial != serialNumber)
            {
                return new List<Entity::NetworkInterface>();
            }

            // All three conditions must hold: the IsPhysical flag, a Type of exactly "physical"
            // (case-sensitive), and the WAN role.
            return data.Response.Results
                .Where(interfaceDto => interfaceDto.IsPhysical && interfaceDto.Type == "physical" && interfaceDto.Role.Equals(RoleWan, StringComparison.OrdinalIgnoreCase))
                .Select(MapInterface)
                .ToList();
        }

        /// <summary>
        /// Returns the first Results dictionary unchanged. Its inner dictionaries have the shape
        /// that MapPerformanceTests filters by tunnel name.
        /// </summary>
        public static Dictionary<string, Dictionary<string, DeviceHealthCheckData>> Map(DeviceWanHealthCheckResponse dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            var result = dto.Result?.FirstOrDefault();
            if (result == null)
            {
                return new Dictionary<string, Dictionary<string, DeviceHealthCheckData>>();
            }

            var data = result.Data.FirstOrDefault();
            if (data == null)
            {
                return new Dictionary<string, Dictionary<string, DeviceHealthCheckData>>();
            }

            if (data.Response?.Results == null || data.Response.Results.Count == 0)
            {
                return new Dictionary<string, Dictionary<string, DeviceHealthCheckData>>();
            }

            return data.Response.Results[0];
        }

        /// <summary>
        /// Inverts profiles into member name -&gt; profile names. For example, profile A with wan1
        /// and wan2 plus profile B with wan1 gives wan1:[A,B] and wan2:[A]. A member repeated
        /// within one profile adds that profile name twice.
        /// </summary>
        public static Dictionary<string, List<string>> Map(List<WanProfileData> wanProfiles)
        {
            // WAN name -> Profile name
            var map = new Dictionary<string, List<string>>();
            foreach (var wanProfile in wanProfiles)
            {
                foreach (var wan in wanProfile.ScopeMembers)
                {
                    if (!map.TryGetValue(wan.Name, out List<string> profileList))
                    {
                        profileList = new List<string>();
                        map.Add(wan.Name, profileList);
                    }

                    profileList.Add(wanProfile.Name);
                }
            }
            
            return map;
        }

        /// <summary>
        /// Unlike the other overloads, it does not check dto for null. Each device name maps to
        /// true only when its ConnectionStatus is Up.
        /// </summary>
        public static Dictionary<string, bool> MapDeviceStatuses(DevicesResponse dto)
        {
            // Device name -> Device Status
            var map = new Dictionary<string, bool>();
            var deviceData = dto.Result.SelectMany(r => r.Data);
            foreach (var device in deviceData)
            {
                var masterStatus = device.ConnectionStatus == ConnectionStatus.Up;
                // Add throws ArgumentException if this name was already recorded, either as an
                // earlier device or as an earlier device's slave.
                map.Add(device.Name, masterStatus);
                if (device.Slaves == null)
                {
                    continue;
                }

                // Update all slave statuses to the same as the master cluster's status.
                foreach (var slave in device.Slaves)
                {
                    // A slave name that was already seen keeps its first status, and skipping it
                    // avoids Add throwing on a duplicate key.
                    if (!map.TryGetValue(slave.Name, out bool _))
                    {
                        map.Add(slave.Name, masterStatus);
                    }
                }
            }
            return map;
        }

        /// <summary>
        /// Keeps results whose key is one of the tunnels and whose status is not "error". Each
        /// becomes a path test identified by the profile name and tunnel key, with the key used as
        /// both ends and a fixed three-minute poll.
        /// </summary>
        public static List<Entity::PerformanceTest> MapPerformanceTests(Dictionary<string, DeviceHealthCheckData> results, ICollection<string> tunnels, WanProfileHealthCheckData profile)
        {
            return results.Where(result => tunnels.Contains(result.Key))
                        .Where(r => !IsDeviceHealthCheckErrorStatus(r.Value.Status))
                        .Select(r => new Entity::PerformanceTest(new PerformanceTestApiKey { Profile = profile.Name, Tunnel = r.Key })
                        {
                            From = r.Key,
                            To = r.Key,
                            PollInterval = TimeSpan.FromMinutes(3),
                            Type = Entity::PerformanceTestType.Path
                        }).ToList();
        }

        /// <summary>
        /// Builds at most one tunnel per destination device per source device. Zones are resolved
        /// to IPsec members, the members are grouped by gateway IP, and each gateway is resolved to
        /// a device. Tunnels that resolve to the same destination are merged.
        /// </summary>
        public static IEnumerable<Entity::Tunnel> MapTunnels(string deviceName, AvailableInterfacesResponse dto, IReadOnlyDictionary<string, VpnIpsecInterface> ipsecInterfaces, List<DeviceAddress> deviceIpAddress, DevicesResponse devices, IReadOnlyDictionary<string, string> interfaceMapping)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            var result = dto.Result?.FirstOrDefault();
            if (result == null)
            {
                return new List<Entity::Tunnel>();
            }

            var data = result.Data.FirstOrDefault();
            if (data == null)
            {
                return new List<Entity::Tunnel>();
            }

            if (data.Response?.Results == null || data.Response.Results.Count == 0)
            {
                return new List<Entity::Tunnel>();
            }

            // Destinations are searched only in the first Result's device list.
            var allDevices = devices.Result[0].Data;
            var allInterfaces = data.Response.Results;
            // A zone needs both the IsSdWanZone flag and a Type of exactly "sdwan-zone".
            var zones = data.Response.Results.Where(interfaceDto => interfaceDto.IsSdWanZone && interfaceDto.Type == "sdwan-zone").ToList();
            var tunnels = new List<Entity::Tunnel>();
            if (zones.Count == 0)
            {
                Log.InfoFormat("Device: '{0}' has no SD-WAN zone interfaces, no tunnels will be added.", deviceName);
            }

            foreach (var zone in zones)
            {
                if (zone.MembersList == null || zone.MembersList.Count == 0)
                {
                    Log.InfoFormat("Device: '{0}' Zone: '{1}' has no members. No tunnels will be created for this zone.", deviceName, zone.Name);
                    continue;
                }
                
                // Tunnel-type members that have no IPsec definition are dropped here. A zone left
                // with no IPsec members is skipped.
                var ipsecList = GetZoneTunnelMembers(allInterfaces, ipsecInterfaces, zone.MembersList);
                if (!ipsecList.Any())
                {
                    Log.InfoFormat("Device: '{0}' Zone: '{1}' has no interfaces matching its members. No tunnels will be created for this zone.", deviceName, zone.Name);
                    continue;
                }

                // Each group key is one gateway IP. Only the keys are used below; MapTunnel
                // reselects the members for a gateway from the full ipsecList.
                var ipsecWithUniqueAddress = ipsecList
                    .GroupBy(ip => ip.GatewayIp)
                    .Distinct()
                    .ToList();

                foreach (var ipsec in ipsecWithUniqueAddress)
                {
                    // Gateways that resolve to no known device are logged and produce no tunnel.
                    if (!TryFindTunnelDestination(ipsec.Key, allDevices, deviceIpAddress, interfaceMapping,
                            out DeviceData destinationDevice))
                    {
                        Log.InfoFormat("Device: '{0}' Zone: '{1}' Gateway: '{2}' could not find tunnel destination.", deviceName, zone.Name, ipsec.Key);
                        continue;
                    }

                    var tunnel = MapTunnel(deviceName, ipsec.Key, allInterfaces, ipsecList, destinationDevice);
                    // Tunnel names are "<device>_to_<destination>", so two gateways that resolve
                    // to the same destination device collide here. The later one only adds its
                    // member names to the first tunnel's Tag; an up status is carried over.
                    var found = tunnels.FirstOrDefault(existing => existing.Name == tunnel.Name);
                    if (found == null)
                    {
                        tunnels.Add(tunnel);
                    }
                    else
                    {
                        // Some profiles will have multiple member paths between the same profiles.
                        // For example a path for fiber and one for 4G LTE.
                        found.Tag += $",{tunnel.Tag}";
                        if (tunnel.Status == Entity::TunnelStatus.Reachable)
                        {
                            found.Status = Entity::TunnelStatus.Reachable;
                        }
                    }
                }

            }

            return tunnels;
        }

        private static Entity::Tunnel MapTunnel(string deviceName, string ipAddress, List<AvailableInterface> interfaces,
            List<VpnIpsecInterface> ipsecInterfaces, DeviceData destinationDevice)
        {
            // SD-WAN runs over IPsec so the IPsec member is the logical member (with BGP etc.).
            // We'll map its underling interfaces to the tunnel's tag to extract ports later.
            var memberNames = ipsecInterfaces
                .Where(ip => ip.GatewayIp == ipAddress)
                .Select(member => member.Name)
                .ToArray();

            // Work out the tunnel status from its members.
            var appliedMembers = interfaces
                .Where(available => memberNames.Any(x => x == available.Name && available.Status.Equals("up", StringComparison.OrdinalIgnoreCase)))
                .ToList();

            // Name the tunnel between 2 devices for uniqueness.
            string name = deviceName + "_to_" + destinationDevice.Name;
            // The destination serial is both the tunnel identity and DestinationId. For example,
            // source "branch1" with destination "hub" and members vpn1 and vpn2 gives the name
            // "branch1_to_hub" and Tag "vpn1,vpn2". Status is Reachable if any named member's
            // interface Status is "up"; Link is not consulted here.
            return new Entity::Tunnel(destinationDevice.Serial)
            {
                Name = name,
                DestinationId = destinationDevice.Serial,
                Status = appliedMembers.Count != 0 ? Entity::TunnelStatus.Reachable : Entity::TunnelStatus.Unreachable,
                PollInterval = TimeSpan.FromMinutes(3),
                // Underling ipsec names to extract later.
                Tag = string.Join(",", memberNames.ToList())
            };
        }

        /// <summary>
        /// Keeps membersList order. A member counts only if it names an available interface flagged
        /// IsTunnel with Type "tunnel", and if the IPsec dictionary has an entry under that name;
        /// other members are skipped silently.
        /// </summary>
        private static List<VpnIpsecInterface> GetZoneTunnelMembers(List<AvailableInterface> interfaces, IReadOnlyDictionary<string, VpnIpsecInterface> ipsecInterfaces, List<string> membersList)
        {
            var ipsecList = new List<VpnIpsecInterface>();
            // Map the zone members to an ipsec (which has the actual link IP and logical information such as BGP).
            foreach (var member in membersList)
            {
                // SingleOrDefault throws InvalidOperationException if two available interfaces
                // share the member name and both qualify.
                var match = interfaces.SingleOrDefault(interfaceDto => interfaceDto.Name == member && interfaceDto.IsTunnel && interfaceDto.Type == "tunnel");
                if (match != null && ipsecInterfaces.TryGetValue(match.Name, out var value))
                {
                    ipsecList.Add(value);
                }
            }
            return ipsecList;
        }

        /// <summary>
        /// Returns the first result object, or a new default CpuUtilization when any level of the
        /// response is missing.
        /// </summary>
        public static CpuUtilization Map(CpuUtilizationResponse dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            var result = dto.Result?.FirstOrDefault();
            if (result == null)
            {
                return new CpuUtilization();
            }

            var data = result.Data.FirstOrDefault();
            if (data == null)
            {
                return new CpuUtilization();
            }

            if (data.Response?.Results == null || data.Response.Results.Count == 0)
            {
                return new CpuUtilization();
            }

            return data.Response.Results[0];
        }

        /// <summary>
        /// Returns the first Results dictionary as-is, or an empty dictionary when any level is
        /// missing.
        /// </summary>
        public static Dictionary<string, VirtualWanMember> Map(VirtualWanMembersResponse dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            var result = dto.Result?.FirstOrDefault();
            if (result == null)
            {
                return new Dictionary<string, VirtualWanMember>();
            }

            var data = result.Data.FirstOrDefault();
            if (data == null)
            {
                return new Dictionary<string, VirtualWanMember>();
            }

            if (data.Response?.Results == null || data.Response.Results.Count == 0)
            {
                return new Dictionary<string, VirtualWanMember>();
            }

            return data.Response.Results[0];
        }

        /// <summary>
        /// Uses the same unwrap as MapDeviceIp but returns the raw first dictionary without
        /// filtering addresses.
        /// </summary>
        public static IReadOnlyDictionary<string, SystemInterfaces> Map(SystemInterfacesResponse dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            var result = dto.Result?.FirstOrDefault();
            if (result == null)
            {
                return new Dictionary<string, SystemInterfaces>();
            }

            var data = result.Data.FirstOrDefault();
            if (data == null)
            {
                return new Dictionary<string, SystemInterfaces>();
            }

            if (data.Response?.Results == null || data.Response.Results.Count == 0)
            {
                return new Dictionary<string, SystemInterfaces>();
            }

            return data.Response.Results[0];
        }

        /// <summary>
        /// Keys IPsec interfaces by Name, which is the form GetZoneTunnelMembers looks them up in.
        /// </summary>
        public static IReadOnlyDictionary<string, VpnIpsecInterface> Map(VpnIpsecInterfacesResponse dto)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            var result = dto.Result?.FirstOrDefault();
            if (result == null)
            {
                return new Dictionary<string, VpnIpsecInterface>();
            }

            var data = result.Data.FirstOrDefault();
            if (data == null)
            {
                return new Dictionary<string, VpnIpsecInterface>();
            }
            
            if (data.Response?.Results == null || data.Response.Results.Count == 0)
            {
                    return new Dictionary<string, VpnIpsecInterface>();
            }

            // ToDictionary throws ArgumentException if two IPsec interfaces have the same Name.
            return data.Response.Results.ToDictionary(ipsec => ipsec.Name, ipsec => ipsec);
        }

        /// <summary>
        /// A record with slaves becomes one device per slave. Each takes its name and serial from
        /// the slave, while hostname, host details and location come from the cluster record. The
        /// member whose serial equals the cluster serial is the one not marked as a slave.
        /// </summary>
        private static IEnumerable<FortinetEdgeDevice> MapDevices(DeviceData data)
        {
            var devices = new List<FortinetEdgeDevice>();
            
            if (data.Slaves != null && data.Slaves.Count > 0)
            {
                foreach (var slave in data.Slaves)
                {
                    var device = new FortinetEdgeDevice(slave.Serial)
                    {
                        Enabled = true,
                        Name = slave.Name,
                        Hostname = data.Hostname,
                        Host = MapHostDetails(data),
                        Location = MapLocation(data),
                        IsSlaveDevice = data.Serial != slave.Serial
                    };
                    
                    // Replace the serial with the slave device's serial
                    device.Host.Serial = slave.Serial;

                    devices.Add(device);
                }
            }
            else
            {
                var device = new FortinetEdgeDevice(data.Serial)
                {
                    Enabled = true,
                    Name = data.Name,
                    Hostname = data.Hostname,
                    Host = MapHostDetails(data),
                    Location = MapLocation(data),
                    IsSlaveDevice = false
                };
                devices.Add(device);
            }
            
            return devices;
        }
        
        /// <summary>
        /// A new HostDetails is built on each call, so MapDevices can overwrite Serial on one
        /// slave's copy without affecting the others. Versions holds the single string form of
        /// Version.
        /// </summary>
        private static HostDetails MapHostDetails(DeviceData device)
        {
            var details = new HostDetails
            {
                Name = device.Name,
                Description = device.Description,
                IP = device.IP,
                Model = device.Platform,
                Serial = device.Serial,
                Versions = new List<string>
                {
                    device.Version.ToString()
                }
            };
            return details;
        }

        /// <summary>
        /// Address is the first IPv4 entry, or null when there is none. Status is set after
        /// construction from Status and Link.
        /// </summary>
        private static Entity::NetworkInterface MapInterface(AvailableInterface interfaceDto)
        {
            var @interface = new Entity::NetworkInterface(interfaceDto.Name)
            {
                Address = interfaceDto.Ipv4Addresses != null && interfaceDto.Ipv4Addresses.Count > 0 ? interfaceDto.Ipv4Addresses.First().IP : null,
                Name = interfaceDto.Name,
                Index = null, // Doesn't make sense in SDWAN
                IsApiPolled = true,
                PollInterval = Poller.PollInterval,
                Speed =
                {
                    Up = interfaceDto.OutBandwidthLimit > 0  ? Entity::Speed.FromKbps(interfaceDto.OutBandwidthLimit) : Entity::Speed.FromMbps(interfaceDto.Speed),
                    Down = interfaceDto.InBandwidthLimit > 0  ? Entity::Speed.FromKbps(interfaceDto.InBandwidthLimit) : Entity::Speed.FromMbps(interfaceDto.Speed)
                }
            };
            
            @interface.Status = ToNetworkInterfaceStatus(interfaceDto);
            return @interface;
        }

        /// <summary>
        /// First tries the addresses gathered from device interfaces, then resolves the device by
        /// name. The interfaceMapping lookup (IP -&gt; device name) is used only when no address
        /// matches at all. If an address matches but its device name is absent from devices, the
        /// result is false without trying the mapping.
        /// </summary>
        private static bool TryFindTunnelDestination(string ipAddress, IEnumerable<DeviceData> devices, List<DeviceAddress> deviceIpAddress, IReadOnlyDictionary<string, string> interfaceMapping, out DeviceData deviceData)
        {
            deviceData = null;
            var device = deviceIpAddress.FirstOrDefault(dev => dev.IpAddress == ipAddress);
            if (device == null)
            {
                if (interfaceMapping.TryGetValue(ipAddress, out string deviceName))
                {
                    var interfaceMappedDevice = devices.FirstOrDefault(dev => dev.Name == deviceName);
                    if (interfaceMappedDevice != null)
                    {
                        deviceData = interfaceMappedDevice;
                        return true;
                    }
                }
                return false;
            }

            var found = devices.FirstOrDefault(dev => dev.Name == device.DeviceName);
            if (found != null)
            {
                deviceData = found;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Trims and ignores case, so " Error " counts as an error status.
        /// </summary>
        private static bool IsDeviceHealthCheckErrorStatus(string status)
        {
            return string.Equals(status.Trim(), "error", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The location identity is the device serial and its display name is the device name.
        /// </summary>
        private static Location MapLocation(DeviceData data)
        {
            var location = new Location(data.Serial)
            {
                Name = data.Name
            };
            return location;
        }

        /// <summary>
        /// Not "up" gives Unknown whatever the link is. "up" with Link "up" gives Up, and "up" with
        /// any other Link gives Down.
        /// </summary>
        private static Entity::NetworkInterfaceStatus ToNetworkInterfaceStatus(AvailableInterface interfaceDto)
        {
            var isUp = interfaceDto.Status.Equals("up", StringComparison.OrdinalIgnoreCase);
            var isLinkUp = interfaceDto.Link.Equals("up", StringComparison.OrdinalIgnoreCase);

            if (!isUp)
            {
                // Fortinet display all kinds of things as up, so we have to be more specific
                return Entity::NetworkInterfaceStatus.Unknown;
            }

            return isLinkUp ? Entity::NetworkInterfaceStatus.Up : Entity::NetworkInterfaceStatus.Down;
        }

        /// <summary>
        /// Only MapTunnels writes to this logger, at info level, when zones, members, gateways or
        /// destinations are missing.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(nameof(ModelMapper));
    }
}
