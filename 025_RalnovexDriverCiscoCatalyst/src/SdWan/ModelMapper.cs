/*
 * Turns vManage API DTOs into driver discovery objects: interface statuses become network
 * interfaces, BFD sessions paired with device statuses become tunnels with optional performance
 * tests, and device statuses become controllers or edge devices with host details. Each public Map
 * overload returns null (or an empty list) when the input lacks an identifier, so callers must
 * skip null results. Address, speed, time and status conversions are shared private helpers.
 */
using Ralnovex.Driver.CiscoCatalyst.Api.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Ralnovex.Driver.CiscoCatalyst.SdWan
{
    /// <summary>
    /// Maps DTOs returned by the API to Driver model (discovery) objects.
    /// </summary>
    internal static class ModelMapper
    {
        private const string SitePrefix = "Site ";
        /// <summary>
        /// Base for vManage timestamps, which ToDateTime treats as milliseconds since the Unix
        /// epoch in UTC.
        /// </summary>
        private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Maps an API model to a driver model.
        /// </summary>
        public static Network.NetworkInterface Map(IInterfaceStatus dto, TimeSpan pollInterval)
        {
            // VDeviceDataKey becomes the interface identifier, so an interface without one cannot
            // be tracked and is dropped.
            if (string.IsNullOrEmpty(dto.VDeviceDataKey))
            {
                return null;
            }

            if (string.IsNullOrEmpty(dto.IfName))
            {
                return null;
            }

            var netInterface = new Network.NetworkInterface(dto.VDeviceDataKey);
            // The single reported speed is used for both directions; for example, 100 Mbps becomes
            // 100,000,000 bits/s up and down.
            long? bitsPerSecond = ToBitsPerSecond(dto.SpeedMbps);

            netInterface.Name = dto.IfName;
            netInterface.Index = (int)dto.IfIndex;
            netInterface.Address = MapAddress(dto);
            netInterface.Speed.Up = bitsPerSecond;
            netInterface.Speed.Down = bitsPerSecond;
            netInterface.Status = ToNetworkInterfaceStatus(dto.IfOperStatus);
            netInterface.PollInterval = pollInterval;

            return netInterface;
        }

        /// <summary>
        /// Maps an API model to a driver model.
        /// </summary>
        public static List<Network.Tunnel> Map(
            List<BFDSession> sessions,
            IList<DeviceStatus> devices,
            bool mapPerformanceWatches,
            TimeSpan pollInterval)
        {
            var tunnels = new List<Network.Tunnel>();

            // An empty session list yields an empty list, never null.
            if (!sessions.Any())
            {
                return tunnels;
            }

            // One tunnel is built per distinct SystemIp, so several sessions from the same system
            // collapse into a single tunnel.
            var distinctSourceDevices = sessions.Select((session) => session.SystemIp).Distinct();

            foreach (var ip in distinctSourceDevices)
            {
                var sourceDevice = sessions.First((device) => device.SystemIp == ip);
                // Matches the device by the session's own SystemIp; SingleOrDefault throws if two
                // devices share that IP, and sessions with no matching device produce no tunnel.
                var destinationDevice = devices.SingleOrDefault((device) => device.SystemIp == sourceDevice.SystemIp);

                if (destinationDevice == null)
                {
                    continue;
                }

                string id = sourceDevice.VdeviceName + "-" + destinationDevice.SystemIp;

                var tunnel = new Network.Tunnel(id)
                {
                    Name = sourceDevice.VdeviceHostName + "_to_" + destinationDevice.HostName,
                    DestinationId = sourceDevice.SystemIp,
                    PollInterval = pollInterval,
                    Status = Network.TunnelStatus.Reachable
                };

                if (mapPerformanceWatches)
                {
                    // Every session of this SystemIp becomes one performance test keyed by its
                    // VDeviceDataKey, running from its local color to its remote color.
                    var connections = sessions.Where((device) => device.SystemIp == ip);
                    tunnel.PerformanceTests.AddRange(connections.Select((link) => new Network.PerformanceTest(link.VDeviceDataKey)
                    {
                        From = link.LocalColor,
                        To = link.Color,
                        PollInterval = pollInterval,
                        Type = Network.PerformanceTestType.Tunnel
                    }));
                }

                tunnels.Add(tunnel);
            }

            return tunnels;
        }

        private static ICiscoCatalystDevice CreateDevice(string id, DeviceType type)
        {
            // Without a system IP no identifier exists, so no device is created.
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            switch (type)
            {
                case DeviceType.vManage:
                    return new Controller(id);
                case DeviceType.vEdge:
                    return new Device(id);
            }

            // Device types other than vManage and vEdge are not modelled and map to null.
            return null;
        }

        /// <summary>
        /// Convert an operational status from Cisco Catalyst into an device status.
        /// </summary>
        public static ICiscoCatalystDevice Map(DeviceStatus dto)
        {
            var device = CreateDevice(dto.SystemIp, dto.DeviceType);
            if (device == null)
            {
                return null;
            }

            device.CpuCount = dto.TotalCpuCount;
            device.Enabled = true;
            device.Name = dto.HostName;

            IPAddress address;

            var details = new HostDetails
            {
                Description = FormatDescription(dto),
                Name = dto.HostName,
                IP = IPAddress.TryParse(dto.SystemIp, out address) ? address.ToString() : null,
                LastRestarted = ToDateTime(dto.UptimeDate),
                Model = dto.DeviceModel,
                Serial = dto.Uuid,
                Versions = new List<string> { dto.Version }
            };

            device.SetHost(details);
            // Only edge devices get a location; site id 100 becomes location "100" named "Site
            // 100".
            if (device is Device vEdge)
            {
                var siteId = dto.SiteId.ToString();
                vEdge.Location = new Location(siteId) { Name = SitePrefix + siteId };
            }

            return device;
        }

        /// <summary>
        /// Convert speed specified in Mbps to bits/second.
        /// </summary>
        public static long? ToBitsPerSecond(double? speedMbps)
        {
            // Missing or negative speeds are reported as unknown rather than zero.
            if (!speedMbps.HasValue || speedMbps < 0)
            {
                return null;
            }

            try
            {
                // Convert.ToInt64 rounds the double and throws OverflowException when it is out of
                // range or NaN.
                return Convert.ToInt64(speedMbps * 1000000);
            }
            catch
            {
                // Any conversion failure falls back to this fixed value.
                return 1000000000000;
            }
        }

        private static string FormatDescription(DeviceStatus dto)
        {
            // Missing model, OS or platform text is shown as "Unknown" so the description always
            // has the same shape.
            return string.Format("CiscoCatalyst {0} OS: {1} Platform: {2} CPUs: {3}", dto.DeviceModel ?? "Unknown", dto.DeviceOs ?? "Unknown", dto.Platform ?? "Unknown", dto.TotalCpuCount);
        }

        private static string MapAddress(IInterfaceStatus dto)
        {
            string ipAddress = ParseAddress(dto.IpAddress);
            string ipv6Address = ParseAddress(dto.Ipv6Address);

            switch (dto.AfType)
            {
                case AfType.IPv4:
                    return ipAddress;

                case AfType.IPv6:
                    return ipv6Address;

                default:
                    return ipv6Address != null && ipv6Address != "0.0.0.0" ? ipv6Address : ipAddress;
            }
        }

        private static string ParseAddress(string address)
        {
            if (address == null || address == "-")
            {
                return "0.0.0.0";
            }

            int position = address.IndexOf("/", StringComparison.OrdinalIgnoreCase);

            if (position > 0)
            {
                address = address.Substring(0, position);
            }

            IPAddress.TryParse(address, out IPAddress value);

            // Text that still fails to parse yields null, not the placeholder.
            return value?.ToString();
        }

        private static DateTime ToDateTime(long milliseconds)
        {
            return epoch.AddMilliseconds(milliseconds);
        }

        private static Network.NetworkInterfaceStatus ToNetworkInterfaceStatus(IfOperStatus operationalStatus)
        {
            switch (operationalStatus)
            {
                case IfOperStatus.Up:
                // Ready counts as Up; every status other than Up, Ready and Down maps to Unknown.
                case IfOperStatus.Ready: return Network.NetworkInterfaceStatus.Up;
                case IfOperStatus.Down: return Network.NetworkInterfaceStatus.Down;
            }

            return Network.NetworkInterfaceStatus.Unknown;
        }
    }
}
