using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using Ralnovex.Driver.Policies;

namespace Ralnovex.Driver.Meraki.Api.v1
{
    /// <summary>
    /// Meraki API library.
    /// </summary>
    public interface IMerakiApi
    {
        /// <summary>
        /// Return a list of all ports along with their respective information.
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="timespan"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api.v1/#!get-device-switch-ports-statuses
        /// </remarks>
        Task<IList<SwitchPortStatusDto>> GetDeviceSwitchPortsStatusesAsync(string serial, TimeSpan timespan, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return a list of all ports along with their respective information.
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="date"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api.v1/#!get-device-switch-ports-statuses
        /// </remarks>
        Task<IList<SwitchPortStatusDto>> GetDeviceSwitchPortsStatusesAsync(string serial, DateTime date, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the switch port status packets.
        /// </summary>
        /// <param name="serial"></param>
        /// <param name="timespan"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api.v1/#!get-device-switch-port-statuses-packets
        /// </remarks>
        Task<IList<SwitchPortsPacketsDto>> GetDeviceSwitchPortsStatusesPacketsAsync(string serial, TimeSpan timespan, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the uplink bandwidth settings for your MX network. Network must be MX type.
        /// </summary>
        /// <param name="networkId"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        ///  https://developer.cisco.com/meraki/api.v1/#!get-network-appliance-traffic-shaping-uplink-bandwidth
        /// </remarks>
        Task<UplinkSettingsDto> GetNetworkApplianceTrafficShapingUplinkBandwidthAsync(string networkId, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the uplink usage history in kilobits per second for your MX networks.
        /// </summary>
        /// <param name="networkId"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        ///  https://developer.cisco.com/meraki/api.v1/#!get-network-appliance-uplinks-usage-history
        /// </remarks>
        Task<IList<UplinkUsageHistoryDto>> GetNetworkApplianceUplinksUsageHistoryAsync(string networkId, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return the SNMP settings for a network.
        /// </summary>
        /// <param name="networkId"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api.v1/#!get-network-snmp
        /// </remarks>
        Task<NetworkSnmpSettingsDto> GetNetworkSnmpAsync(string networkId, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Returns online clients for a specific network.
        /// </summary>
        /// <param name="networkId"></param>
        /// <param name="period"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api.v1/#!get-network-wireless-clients
        /// </remarks>
        Task<IList<NetworkClientDto>> GetNetworkWirelessClientsAsync(string networkId, TimeSpan period, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Returns online clients for a specific network.
        /// </summary>
        /// <param name="networkId"></param>
        /// <param name="period"></param>
        /// <param name="online"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api.v1/#!get-network-wireless-clients
        /// </remarks>
        Task<IList<NetworkClientDto>> GetNetworkWirelessClientsAsync(string networkId, TimeSpan period, bool online, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Returns the usage history at the network level for network and device
        /// </summary>
        /// <param name="networkId"></param>
        /// <param name="deviceSerial"></param>
        /// <param name="period"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api.v1/#!get-network-wireless-usage-history
        /// </remarks>
        Task<IList<WirelessUsageHistoryDto>> GetNetworkWirelessUsageHistoryAsync(string networkId, string deviceSerial, TimeSpan period, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Returns all available interface statuses of organization devices. 
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-appliance-uplink-statuses
        /// </remarks>
        Task<IList<OrganizationDeviceUplinkDto>> GetOrganizationApplianceUplinkStatusesAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return the uplink usage history in kilobits per second for organization networks
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-appliance-uplinks-usage-by-network
        /// </remarks>
        Task<IList<UplinkUsageByNetworkDto>> GetOrganizationApplianceUplinksUsageByNetworkAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return data transfer for IPsec peers.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-appliance-vpn-stats
        /// </remarks>
        Task<IList<TunnelStatsDto>> GetOrganizationApplianceVpnStatsAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return status of IPsec peers, including uptime and connectivity to other VPN subnets. This endpoint requires the Early Access API. This endpoint will only return results for MXs in NAT mode. 
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-appliance-vpn-statuses/
        /// </remarks>
        Task<IList<TunnelStatusDto>> GetOrganizationApplianceVpnStatusesAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken);

        /// <param name="organizationId"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization
        /// </remarks>
        Task<OrganizationDto> GetOrganizationAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return the uplink status for every Cellular Gateway in an organization
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-cellular-gateway-uplink-statuses
        /// </remarks>
        Task<IList<CellularGatewayStatusDto>> GetOrganizationCellularGatewayUplinkStatusesAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return the devices in an organization.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-devices
        /// </remarks>
        Task<IList<DeviceDto>> GetOrganizationDevicesAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return the devices status in an organization.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="productTypes"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-devices-availabilities.
        /// </remarks>
        Task<IList<DeviceAvailabilityDto>> GetOrganizationDevicesAvailabilitiesAsync(string organizationId, string[] productTypes, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return the availability change history for devices in an organization.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="period"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-devices-availabilities-change-history
        /// </remarks>
        Task<IList<DeviceChangeHistoryDto>> GetOrganizationDevicesAvailabilitiesChangeHistoryAsync(string organizationId, TimeSpan period, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return the overview of devices in an organization paginated by model. Use device availabilities to get a meaning status.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="logContext"></param>
        /// <param name="productTypes"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-devices-overview-by-model
        /// </remarks>
        Task<DeviceOverviewDto> GetOrganizationDevicesOverviewByModelAsync(string organizationId, string[] productTypes, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return the devices status in an organization.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="productTypes"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-devices-statuses
        /// </remarks>
        Task<IList<DeviceStatusDto>> GetOrganizationDevicesStatusesAsync(string organizationId, string[] productTypes, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return the devices status in an organization.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="productTypes"></param>
        /// <param name="statuses"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-devices-statuses.
        /// </remarks>
        Task<IList<DeviceStatusDto>> GetOrganizationDevicesStatusesAsync(string organizationId, string[] productTypes, string[] statuses, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return the packet loss and latency to a well-known option.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="period"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-devices-uplinks-loss-and-latency
        /// </remarks>
        Task<IList<UplinkLossAndLatencyDto>> GetOrganizationDevicesUplinksLossAndLatencyAsync(string organizationId, TimeSpan period, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return the claimed devices in an organization.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-inventory-devices
        /// </remarks>
        Task<IList<InventoryDto>> GetOrganizationInventoryDevicesAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return an overview of license state for an organization.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-licenses-overview
        /// </remarks>
        Task<LicensesOverviewDto> GetOrganizationLicensesOverviewAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return the networks in an organization.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-networks
        /// </remarks> 
        Task<IList<NetworkDto>> GetOrganizationNetworksAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return all organizations.
        /// </summary>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organizations
        /// </remarks>  
        Task<IList<OrganizationDto>> GetOrganizationsAsync(LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Returns all ports for every switch in the org
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        ///  https://developer.cisco.com/meraki/api-v1/#!get-organization-switch-ports-by-switch
        /// </remarks>
        Task<IList<PortsBySwitchDto>> GetOrganizationSwitchPortsBySwitchAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return a list of all ports along with their respective information for an entire organization.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="timespan"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-switch-ports-statuses-by-switch
        /// </remarks>
        Task<IList<DeviceSwitchPortStatusDto>> GetOrganizationSwitchPortsStatusesBySwitchAsync(string organizationId, TimeSpan timespan, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return a list of all ports along with their respective information for an entire organization.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="timespan"></param>
        /// <param name="logContext"></param>
        /// <param name="serials"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-switch-ports-statuses-by-switch
        /// </remarks>
        Task<IList<DeviceSwitchPortStatusDto>> GetOrganizationSwitchPortsStatusesBySwitchAsync(string organizationId, TimeSpan timespan, LogContext logContext, string[] serials, CancellationToken cancellationToken);

        /// <summary>
        /// Return a list of all ports along with their respective information for an entire organization.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="period"></param>
        /// <param name="interval"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-switch-ports-usage-history-by-switch-by-interval
        /// </remarks>
        Task<IList<SwitchPortUsageByDeviceByIntervalDto>> GetOrganizationSwitchPortsUsageHistoryByDeviceByIntervalAsync(string organizationId, TimeSpan period, TimeSpan interval, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return a list of all ports along with their respective information for an entire organization.
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="period"></param>
        /// <param name="interval"></param>
        /// <param name="logContext"></param>
        /// <param name="serials"></param>
        /// <param name="cancellationToken"></param>
        /// <remarks>
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-switch-ports-usage-history-by-switch-by-interval
        /// </remarks>
        Task<IList<SwitchPortUsageByDeviceByIntervalDto>> GetOrganizationSwitchPortsUsageHistoryByDeviceByIntervalAsync(string organizationId, TimeSpan period, TimeSpan interval, LogContext logContext, string[] serials, CancellationToken cancellationToken);

        /// <summary>
        /// Return usage history for devices in an organization.
        /// </summary>
        /// <remarks>
        /// NOTE: This seems to only work with access points.
        /// </remarks>
        /// <param name="organizationId"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        Task<IList<AccessPointDto>> GetOrganizationWirelessClientsOverviewByDeviceAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken);

        /// <summary>
        /// Return list of all channel utilization on all devices.
        /// https://developer.cisco.com/meraki/api-v1/#!get-organization-wireless-devices-channel-utilization-by-device
        /// </summary>
        /// <param name="organizationId"></param>
        /// <param name="period"></param>
        /// <param name="logContext"></param>
        /// <param name="cancellationToken"></param>
        Task<IList<WirelessChannelUtilization>> GetOrganizationWirelessDevicesChannelUtilizationByDeviceAsync(string organizationId, TimeSpan period, LogContext logContext, CancellationToken cancellationToken);
    }
}
