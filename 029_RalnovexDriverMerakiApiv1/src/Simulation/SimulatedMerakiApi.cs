/*
 * Answers IMerakiApi calls from an in-memory SimulatedEnvironment instead of a remote service.
 * Only GetOrganizationsAsync, GetOrganizationAsync and GetOrganizationDevicesAsync return data;
 * every other endpoint goes through NotImplemented, which throws. Each of the data-returning
 * methods and NotImplemented calls Authenticate first, so an invalid key fails before any lookup.
 * Results are built synchronously and wrapped with Task.FromResult, and the LogContext and
 * CancellationToken arguments are not used by any method. The environment passed to the
 * constructor is the only state, and it is read on every call.
 */
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.Meraki.Api.v1.Simulation
{
    public sealed class SimulatedMerakiApi : IMerakiApi
    {
        /// <summary>
        /// The only state, read at call time rather than copied at construction, so later changes
        /// to the environment's properties are seen by subsequent calls.
        /// </summary>
        private readonly SimulatedEnvironment simulatedEnvironment;

        public SimulatedMerakiApi(SimulatedEnvironment simulatedEnvironment)
        {
            // Rejecting null here means no method later needs to guard against a missing
            // environment.
            this.simulatedEnvironment = simulatedEnvironment ?? throw new ArgumentNullException(nameof(simulatedEnvironment));
        }

        public Task<IList<SwitchPortStatusDto>> GetDeviceSwitchPortsStatusesAsync(string serial, DateTime date, LogContext logContext, CancellationToken cancellationToken)
        {
            // Like every stub below, this throws synchronously from the method call itself rather
            // than returning a faulted task, because NotImplemented never returns.
            return NotImplemented<IList<SwitchPortStatusDto>>();
        }

        public Task<IList<SwitchPortStatusDto>> GetDeviceSwitchPortsStatusesAsync(string serial, TimeSpan timespan, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<SwitchPortStatusDto>>();
        }

        public Task<IList<SwitchPortsPacketsDto>> GetDeviceSwitchPortsStatusesPacketsAsync(string serial, TimeSpan timespan, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<SwitchPortsPacketsDto>>();
        }

        public Task<UplinkSettingsDto> GetNetworkApplianceTrafficShapingUplinkBandwidthAsync(string networkId, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<UplinkSettingsDto>();
        }

        public Task<IList<UplinkUsageHistoryDto>> GetNetworkApplianceUplinksUsageHistoryAsync(string networkId, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<UplinkUsageHistoryDto>>();
        }

        public Task<NetworkSnmpSettingsDto> GetNetworkSnmpAsync(string networkId, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<NetworkSnmpSettingsDto>();
        }

        public Task<IList<NetworkClientDto>> GetNetworkWirelessClientsAsync(string networkId, TimeSpan period, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<NetworkClientDto>>();
        }

        public Task<IList<NetworkClientDto>> GetNetworkWirelessClientsAsync(string networkId, TimeSpan period, bool online, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<NetworkClientDto>>();
        }

        public Task<IList<WirelessUsageHistoryDto>> GetNetworkWirelessUsageHistoryAsync(string networkId, string deviceSerial, TimeSpan period, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<WirelessUsageHistoryDto>>();
        }

        public Task<IList<OrganizationDeviceUplinkDto>> GetOrganizationApplianceUplinkStatusesAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<OrganizationDeviceUplinkDto>>();
        }

        public Task<IList<UplinkUsageByNetworkDto>> GetOrganizationApplianceUplinksUsageByNetworkAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<UplinkUsageByNetworkDto>>();
        }

        public Task<IList<TunnelStatsDto>> GetOrganizationApplianceVpnStatsAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<TunnelStatsDto>>();
        }

        public Task<IList<TunnelStatusDto>> GetOrganizationApplianceVpnStatusesAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<TunnelStatusDto>>();
        }

        public Task<OrganizationDto> GetOrganizationAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken)
        {
            Authenticate();

            // String equality is ordinal and case-sensitive, and FirstOrDefault returns the first
            // match if two organizations share an Id. Organizations must be non-null, or the LINQ
            // call throws before the NotFound check.
            OrganizationDto organizationDto = simulatedEnvironment.Organizations.FirstOrDefault(org => org.Id == organizationId);
            if (organizationDto == null)
            {
                // Unknown ids surface as a NotFound HttpStatusCodeException carrying the requested
                // id in the message.
                throw new HttpStatusCodeException(HttpStatusCode.NotFound, "Organization could not be found: " + organizationId);
            }
            
            return Task.FromResult(organizationDto);
        }

        public Task<IList<CellularGatewayStatusDto>> GetOrganizationCellularGatewayUplinkStatusesAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<CellularGatewayStatusDto>>();
        }

        public Task<IList<DeviceDto>> GetOrganizationDevicesAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken)
        {
            Authenticate();

            // Devices maps organization id to that organization's devices, so existence is judged
            // by its keys, not by Organizations. For example, an organization "A" listed in
            // Organizations but absent from Devices succeeds in GetOrganizationAsync yet gets
            // NotFound here. A null Devices map is treated the same as a missing key.
            if (simulatedEnvironment.Devices == null || !simulatedEnvironment.Devices.TryGetValue(organizationId, out var devices))
            {
                throw new HttpStatusCodeException(HttpStatusCode.NotFound, "Organization could not be found: " + organizationId);
            }

            // A key present with a null value means a known organization with no devices. It
            // yields a fresh empty list that is not stored back, whereas a missing key yields
            // NotFound.
            if (devices == null)
            {
                devices = new List<DeviceDto>();
            }
            
            // The cast makes Task.FromResult infer Task<IList<DeviceDto>>, matching the return
            // type, since Task<T> is not covariant.
            return Task.FromResult((IList<DeviceDto>)devices);
        }

        public Task<IList<DeviceAvailabilityDto>> GetOrganizationDevicesAvailabilitiesAsync(string organizationId, string[] productTypes, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<DeviceAvailabilityDto>>();
        }

        public Task<IList<DeviceChangeHistoryDto>> GetOrganizationDevicesAvailabilitiesChangeHistoryAsync(string organizationId, TimeSpan period, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<DeviceChangeHistoryDto>>();
        }

        public Task<DeviceOverviewDto> GetOrganizationDevicesOverviewByModelAsync(string organizationId, string[] productTypes, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<DeviceOverviewDto>();
        }

        public Task<IList<DeviceStatusDto>> GetOrganizationDevicesStatusesAsync(string organizationId, string[] productTypes, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<DeviceStatusDto>>();
        }

        public Task<IList<DeviceStatusDto>> GetOrganizationDevicesStatusesAsync(string organizationId, string[] productTypes, string[] statuses, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<DeviceStatusDto>>();
        }

        public Task<IList<UplinkLossAndLatencyDto>> GetOrganizationDevicesUplinksLossAndLatencyAsync(string organizationId, TimeSpan period, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<UplinkLossAndLatencyDto>>();
        }

        public Task<IList<InventoryDto>> GetOrganizationInventoryDevicesAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<InventoryDto>>();
        }

        public Task<LicensesOverviewDto> GetOrganizationLicensesOverviewAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<LicensesOverviewDto>();
        }

        public Task<IList<NetworkDto>> GetOrganizationNetworksAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<NetworkDto>>();
        }

        public Task<IList<OrganizationDto>> GetOrganizationsAsync(LogContext logContext, CancellationToken cancellationToken)
        {
            Authenticate();

            // Returns the environment's Organizations as-is, with no null check: a null list gives
            // a null result, and an empty list gives an empty result. The cast serves the same
            // type-inference purpose as in GetOrganizationDevicesAsync.
            return Task.FromResult((IList<OrganizationDto>)simulatedEnvironment.Organizations);
        }

        public Task<IList<PortsBySwitchDto>> GetOrganizationSwitchPortsBySwitchAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<PortsBySwitchDto>>();
        }

        public Task<IList<DeviceSwitchPortStatusDto>> GetOrganizationSwitchPortsStatusesBySwitchAsync(string organizationId, TimeSpan timespan, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<DeviceSwitchPortStatusDto>>();
        }

        public Task<IList<DeviceSwitchPortStatusDto>> GetOrganizationSwitchPortsStatusesBySwitchAsync(string organizationId, TimeSpan timespan, LogContext logContext, string[] serials, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<DeviceSwitchPortStatusDto>>();
        }

        public Task<IList<SwitchPortUsageByDeviceByIntervalDto>> GetOrganizationSwitchPortsUsageHistoryByDeviceByIntervalAsync(string organizationId, TimeSpan period, TimeSpan interval, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<SwitchPortUsageByDeviceByIntervalDto>>();
        }

        public Task<IList<SwitchPortUsageByDeviceByIntervalDto>> GetOrganizationSwitchPortsUsageHistoryByDeviceByIntervalAsync(string organizationId, TimeSpan period, TimeSpan interval, LogContext logContext, string[] serials, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<SwitchPortUsageByDeviceByIntervalDto>>();
        }

        public Task<IList<AccessPointDto>> GetOrganizationWirelessClientsOverviewByDeviceAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<AccessPointDto>>();
        }

        public Task<IList<WirelessChannelUtilization>> GetOrganizationWirelessDevicesChannelUtilizationByDeviceAsync(string organizationId, TimeSpan period, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<WirelessChannelUtilization>>();
        }
        
        private void Authenticate()
        {
            // Validity is a flag set on the environment; no key value is compared here. The status
            // is NotFound, the same code used for unknown organizations, so only the message tells
            // them apart.
            if (!simulatedEnvironment.IsValidApiKey)
            {
                throw new HttpStatusCodeException(HttpStatusCode.NotFound, "API key is invalid");
            }
        }

        /// <summary>
        /// Declared as Task&lt;T&gt; so each stub can be written as a return statement, but every
        /// path throws. Authenticate runs first, so an invalid key reports the key error instead of
        /// the not-implemented error.
        /// </summary>
        private Task<T> NotImplemented<T>()
        {
            Authenticate();
            throw new HttpStatusCodeException(HttpStatusCode.NotFound, "Simulated endpoint not implemented.");
        }

        /// <summary>
        /// Inventory queries are also unsimulated and fail the same way as the other stubs.
        /// </summary>
        public Task<IList<InventoryDto>> QueryInventory(string organizationId, LogContext logContext, CancellationToken cancellationToken)
        {
            return NotImplemented<IList<InventoryDto>>();
        }
    }
}
