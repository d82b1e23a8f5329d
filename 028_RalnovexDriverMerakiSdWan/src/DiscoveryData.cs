/*
 * Holds one snapshot of Meraki organization data gathered for discovery. The data is passed in
 * once through the constructor and exposed through read-only properties. Most inputs are stored as
 * given. Loss-and-latency stats are regrouped by serial and uplink, and device availabilities are
 * reduced to a private set of dormant serials that IsDormant queries. WithDeviceData builds a
 * reduced snapshot with only networks, devices, inventory, licenses and switch port data, and
 * every other property null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralnovex.Driver.Meraki.Api.v1.Dto;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public sealed class DiscoveryData
    {
        public DiscoveryData(
            OrganizationDto organization, 
            IReadOnlyList<NetworkDto> networks,
            IReadOnlyList<DeviceDto> devices,
            IReadOnlyList<DeviceAvailabilityDto> deviceAvailabilities,
            IReadOnlyDictionary<string, OrganizationDeviceUplinkDto> uplinks,
            IReadOnlyList<UplinkLossAndLatencyDto> uplinkLossAndLatency,
            IReadOnlyDictionary<string, UplinkSettingsDto> bandwidths,
            IReadOnlyList<TunnelStatusDto> tunnels,
            IReadOnlyDictionary<string, TunnelStatsDto> tunnelStatistics,
            IReadOnlyDictionary<string, List<MerakiSwitchPort>> switchPorts,
            IReadOnlyDictionary<string, List<SwitchPortStatusDto>> switchPortStatuses,
            IReadOnlyDictionary<string, CellularGatewayStatusDto> cellularGatewayStatuses,
            IReadOnlyList<InventoryDto> inventory,
            LicensesOverviewDto licensesOverview)
        {
            Organization = organization;
            Networks = networks;
            Devices = devices;
            DeviceAvailabilities = deviceAvailabilities;
            Uplinks = uplinks;
            Bandwidths = bandwidths;
            Tunnels = tunnels;
            TunnelStatistics = tunnelStatistics;
            SwitchPorts = switchPorts;
            SwitchPortStatuses = switchPortStatuses;
            CellularGatewayStatuses = cellularGatewayStatuses;
            Inventory = inventory;
            LicensesOverview = licensesOverview;

            // Groups the flat stats into one list per (Serial, Uplink) pair, keeping input order
            // within each list; for example, stats for Q1/wan1, Q1/wan1 and Q1/wan2 give two keys,
            // the first with two entries. A null input leaves the property null rather than empty,
            // so readers must check it.
            UplinkLossAndLatency = uplinkLossAndLatency?
                .GroupBy(stat => new ValueTuple<string, string>(stat.Serial, stat.Uplink))
                .ToDictionary(group => group.Key, group => (IReadOnlyList<UplinkLossAndLatencyDto>)group.ToList());

            // MX Devices don't contain an availabilityStatus for their switch ports. As such,
            // we need to track which devices are dormant based on the responses from the
            // /organization/:id/devices/availablities endpoint. Each object returned in 
            // that endpoint has a status "dormant" whereby it indicates that that serial id
            // is not checked in
            if (deviceAvailabilities != null)
            {
                // Only entries with a non-empty serial and a Dormant status count; the set drops
                // repeated serials and compares them case-sensitively.
                var serials = deviceAvailabilities.Where(item => !string.IsNullOrEmpty(item.Serial) && item.Status == DeviceStatus.Dormant).Select(item => item.Serial);
                dormantStatuses = new HashSet<string>(serials);
            }
            else
            {
                // An empty set keeps IsDormant callable when no availability data was fetched, and
                // it then reports every device as not dormant.
                dormantStatuses = new HashSet<string>();
            }
        }

        /// <summary>
        /// Serials seen as dormant at construction; filled once in the constructor and not changed
        /// afterwards.
        /// </summary>
        private readonly HashSet<string> dormantStatuses;

        /// <summary>
        /// Gets the average-period bandwidth speed per device network and selected uplink. Where the key is constructed
        /// of {networkId}_{uplink}
        /// </summary>
        public IReadOnlyDictionary<string, UplinkSettingsDto> Bandwidths { get; }

        public IReadOnlyDictionary<string, CellularGatewayStatusDto> CellularGatewayStatuses { get; }

        public IReadOnlyList<DeviceDto> Devices { get; }

        public IReadOnlyList<DeviceAvailabilityDto> DeviceAvailabilities { get; }

        public IReadOnlyList<InventoryDto> Inventory { get; }

        public LicensesOverviewDto LicensesOverview { get; }

        public IReadOnlyList<NetworkDto> Networks { get; }

        public OrganizationDto Organization { get; }

        public IReadOnlyDictionary<string, OrganizationDeviceUplinkDto> Uplinks { get; }

        /// <summary>
        /// List of loss and latency stats per serial and uplink
        /// </summary>
        public IReadOnlyDictionary<ValueTuple<string, string>, IReadOnlyList<UplinkLossAndLatencyDto>> UplinkLossAndLatency { get; }
        
        public IReadOnlyDictionary<string, List<MerakiSwitchPort>> SwitchPorts { get; }

        public IReadOnlyDictionary<string, List<SwitchPortStatusDto>> SwitchPortStatuses { get; }

        public IReadOnlyList<TunnelStatusDto> Tunnels { get; }

        public IReadOnlyDictionary<string, TunnelStatsDto> TunnelStatistics { get; }

        /// <summary>
        /// Returns true only for serials the availability data marked dormant; unknown serials and
        /// null give false.
        /// </summary>
        public bool IsDormant(string serial)
        {
            return dormantStatuses.Contains(serial);
        }

        /// <summary>
        /// Builds a snapshot for device-only discovery: the organization, availabilities, uplinks,
        /// bandwidths, tunnels, tunnel statistics, cellular statuses and loss-and-latency stats are
        /// all null, and IsDormant returns false for every serial. Switch port data stays null
        /// unless it is passed in.
        /// </summary>
        public static DiscoveryData WithDeviceData(
            IReadOnlyList<NetworkDto> networks,
            IReadOnlyList<DeviceDto> devices,
            IReadOnlyList<InventoryDto> inventory,
            LicensesOverviewDto licensesOverview,
            IReadOnlyDictionary<string, List<MerakiSwitchPort>> switchPorts = null,
            IReadOnlyDictionary<string, List<SwitchPortStatusDto>> switchPortStatuses = null)
        {
            return new DiscoveryData(
                null, 
                networks,
                devices,
                null,
                null,
                null,
                null,
                null,
                null,
                switchPorts,
                switchPortStatuses,
                null,
                inventory,
                licensesOverview);
        }
    }
}
