/*
 * Builds a fresh controller model from the API on each call to BuildAsync. Device statuses,
 * interface statuses and BFD sessions are fetched concurrently, and each mapped device then gets
 * its interfaces and tunnels attached, or copied from the current model when the matching Include
 * flag is off. Device statuses that share a system IP are dropped before mapping, and interfaces
 * are filtered by type, VPN and address family. The first mapped controller becomes the result:
 * all mapped devices become its children, and its settings and per-device watches are copied from
 * the current model.
 */
using Ralnovex.Driver.CiscoCatalyst.Api;
using Ralnovex.Driver.CiscoCatalyst.Api.Dto;
using Ralnovex.Driver.Network;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.CiscoCatalyst.SdWan
{
    internal sealed class ModelBuilder
    {
        private readonly ICiscoCatalystApi api;
        /// <summary>
        /// Interface type names accepted for cEdge interfaces; the case-insensitive comparer lets
        /// API values match whatever their casing.
        /// </summary>
        private readonly HashSet<string> includedInterfaces;
        private readonly ILog log;

        public ModelBuilder(ICiscoCatalystApi api, ILog? log = null)
        {
            this.api = api ?? throw new ArgumentNullException(nameof(api));
            // Without an injected logger, a logger named after this class is used.
            this.log = log ?? LogManager.GetLogger(nameof(ModelBuilder));
            includedInterfaces = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "iana-iftype-ethernet-csmacd",
                "iana-iftype-ppp"
            };
        }

        public async Task<Controller> BuildAsync(Controller current, CancellationToken cancellationToken = default)
        {
            Task<DeviceStatus[]> devicesTask = GetDevicesAsync(cancellationToken);
            Task<Dictionary<string, List<Network.NetworkInterface>>> interfacesTask = GetInterfacesAsync(current, cancellationToken);
            Task<List<BFDSession>> vEdgeBfdSessionTask = GetBfdSessionsAsync(current, cancellationToken);
            // All three fetches run at once, so the .Result reads below do not block. A failure in
            // any of them faults the whole build.
            await Task.WhenAll(devicesTask, interfacesTask, vEdgeBfdSessionTask);

            Dictionary<string, List<Network.NetworkInterface>> interfaces = interfacesTask.Result;
            List<BFDSession> sessions = vEdgeBfdSessionTask.Result;
            DeviceStatus[] devices = devicesTask.Result;

            var catalystDevices = new List<ICiscoCatalystDevice>();
            foreach (DeviceStatus status in devices)
            {
                // A null from the mapper means the status is skipped and never appears in the
                // model.
                ICiscoCatalystDevice? catalystDevice = ModelMapper.Map(status);
                if (catalystDevice == null)
                {
                    continue;
                }

                catalystDevices.Add(catalystDevice);

                // Controllers take no interfaces or tunnels. Any mapped type that is neither
                // Controller nor Device aborts the whole build.
                if (catalystDevice is Controller controller)
                {
                    continue;
                }
                else if (catalystDevice is Device device)
                {
                    AddInterfaces(device, current, interfaces);
                    // The full de-duplicated status list is passed, not just this device's status.
                    AddTunnels(device, current, sessions, devices);
                }
                else
                {
                    throw new NotSupportedException("Device type not supported: " + catalystDevice.GetType());
                }
            }

            // Only the first mapped controller is kept, and any others are discarded. With no
            // controller, nothing is attached and null is returned.
            Controller? result = catalystDevices.OfType<Controller>().FirstOrDefault();
            if (result != null)
            {
                IList<Device> all = catalystDevices.OfType<Device>().ToList();
                result.Children.Add(all);
                CopyConfiguration(current, result);
            }

            if (current.IncludeTunnels)
            {
                // Hub-to-spoke pruning uses the threshold from the current model, not from the
                // copied result.
                HubHelper.RemoveHubToSpokeTunnels(result, current.HubTunnelThreshold);
            }
            return result;
        }

        private static void AddInterfaces(Device device, Controller current, IReadOnlyDictionary<string, List<Network.NetworkInterface>> interfaces)
        {
            if (!current.IncludeInterfaces)
            {
                // When interfaces are not polled, the device keeps the interfaces copied from the
                // current model.
                Clone.Interfaces(current, device, true);
                return;
            }

            // The map is keyed by VDeviceName, so a device whose Id differs from that name gets no
            // polled interfaces.
            if (interfaces.TryGetValue(device.Id, out List<Network.NetworkInterface>? list))
            {
                device.Interfaces.AddRange(list);
            }
        }

        private static void AddTunnels(Device device, Controller current, IList<BFDSession> sessions, IList<DeviceStatus> statuses)
        {
            if (!current.IncludeTunnels)
            {
                Clone.Tunnels(current, device, true);
                return;
            }

            // Sessions are matched to the device by an exact, case-sensitive comparison of host
            // name and device name.
            var vEdgeBfdSessions = sessions
                .Where(session => session.VdeviceHostName == device.Name)
                .ToList();

            TimeSpan pollInterval = current.GetPollInterval();
            foreach (Tunnel map in ModelMapper.Map(vEdgeBfdSessions, statuses, current.IncludePerformanceTests, pollInterval))
            {
                device.Tunnels.Add(map);
            }
            // Unpolled performance tests are carried over from the current model.
            if (!current.IncludePerformanceTests)
            {
                Clone.PerformanceTests(current, device);
            }
        }

        private Task<List<BFDSession>> GetBfdSessionsAsync(Controller current, CancellationToken cancellationToken)
        {
            if (!current.IncludeTunnels)
            {
                // An empty completed task keeps the concurrent wait in BuildAsync uniform when
                // tunnels are off.
                return Task.FromResult(new List<BFDSession>());
            }

            return api.GetBfdSessionsAsync(cancellationToken);
        }

        private async Task<DeviceStatus[]> GetDevicesAsync(CancellationToken cancellationToken)
        {
            DeviceStatus[] result = await api.GetDevicesAsync(cancellationToken);
            // Duplicates are removed before any mapping, so every later lookup sees each system IP
            // at most once.
            result = RemoveDuplicates(result);
            return result;
        }

        private async Task<Dictionary<string, List<Network.NetworkInterface>>> GetInterfacesAsync(Controller current, CancellationToken cancellationToken)
        {
            if (!current.IncludeInterfaces)
            {
                // The empty map is never read, because AddInterfaces takes its copy path when
                // interfaces are off.
                return new Dictionary<string, List<Network.NetworkInterface>>();
            }

            Task<IInterfaceStatus[]> vEdgeInterfacesTask = api.GetVEdgeInterfacesAsync(cancellationToken);
            Task<IInterfaceStatus[]> cEdgeInterfacesTask = api.GetCEdgeInterfacesAsync(cancellationToken);
            await Task.WhenAll(vEdgeInterfacesTask, cEdgeInterfacesTask);

            TimeSpan pollInterval = current.GetPollInterval();
            // Both tasks have already completed, so these awaits return their results at once.
            IInterfaceStatus[] vEdgeInterfaces = await vEdgeInterfacesTask;
            IInterfaceStatus[] cEdgeInterfaces = await cEdgeInterfacesTask;

            List<IInterfaceStatus> interfaces = vEdgeInterfaces
                .Concat(cEdgeInterfaces)
                .ToList();
            // Null entries and entries without a VDeviceName are dropped. Each remaining group is
            // filtered, mapped, and stripped of null mappings by OfType.
            var map = interfaces
                .Where(i => i?.VDeviceName != null)
                .GroupBy(i => i.VDeviceName, i => i)
                .ToDictionary(i => i.Key, group => group
                    .Where(IncludeInterface)
                    .Select(x => ModelMapper.Map(x, pollInterval))
                    .OfType<Network.NetworkInterface>().ToList());
            return map;
        }

        private static void CopyConfiguration(Controller from, Controller to)
        {
            // These settings come from the current model, because the mapper builds the controller
            // from device status alone.
            to.AutoDiscoverBearerWatches = from.AutoDiscoverBearerWatches;
            to.AutoDiscoverTunnelWatches = from.AutoDiscoverTunnelWatches;
            to.CpuUtilizationType = from.CpuUtilizationType;
            to.CreateLocations = from.CreateLocations;
            to.Hostname = from.Hostname;
            to.HubTunnelThreshold = from.HubTunnelThreshold;
            to.IgnoreCertificateErrors = from.IgnoreCertificateErrors;
            to.Name = from.Name;
            to.Password = from.Password;
            to.Policy = from.Policy;
            to.Thumbprint = from.Thumbprint;
            to.UserName = from.UserName;
            // Watches are appended to the device with the same Id in the current model; new
            // devices get none.
            foreach (Device device in to.Children.OfType<Device>())
            {
                if (from.Children.TryGetValue(device.Id, out Device fromDevice))
                {
                    device.Watches.AddRange(fromDevice.Watches);
                }
            }
        }

        /// <summary>
        /// A cEdge interface must pass all four checks: listed type, VPN "0", a valid IP address
        /// and IPv4. Any other interface needs only IPv4 and a transport port type.
        /// </summary>
        private bool IncludeInterface(IInterfaceStatus interfaceStatus)
        {
            // NOTE: using the OrdinalIgnoreCase comparer on the HashSet includedInterfaces is required to compare the InterfaceType property to these string values
            if (interfaceStatus is CEdgeInterfaceStatus)
            {
                return includedInterfaces.Contains(interfaceStatus.InterfaceType)
                    && interfaceStatus.VpnId == "0"
                    && interfaceStatus.IsValidIpAddress
                    && interfaceStatus.AfType == AfType.IPv4;
            }
            else
            {
                // For example, an IPv4 transport port passes, and an IPv6 transport port fails.
                if (interfaceStatus.AfType != AfType.IPv4)
                {
                    return false;
                }
                if (interfaceStatus.PortType == PortType.Transport)
                {
                    return true;
                }
                return false;
            }
        }

        private DeviceStatus[] RemoveDuplicates(DeviceStatus[] statuses)
        {
            // Statuses with a null SystemIp are left out of every group, so they never reach the
            // result.
            var groups = statuses.Where(status => status.SystemIp != null)
                .GroupBy(status => status.SystemIp)
                .ToList();

            // The grouping is built once and shared by the logging below and the filtering after
            // it.
            if (log.IsInfoEnabled)
            {
                // Logs every status whose DeviceId differs from its SystemIp; a null SystemIp
                // counts as a mismatch.
                var hostnameDoesNotEqualDeviceId = statuses.Where(status => status.DeviceId != status.SystemIp);
                foreach (DeviceStatus status in hostnameDoesNotEqualDeviceId)
                {
                    log.Info($"Found mismatch: DeviceId: {status.DeviceId} SystemIp: {status.SystemIp} HostName: {status.HostName} BoardSerial: {status.BoardSerial}");
                }

                var gt1 = groups.Where(g => g.Count() > 1);
                foreach (var group in gt1)
                {
                    log.Info("Found duplicate device:");
                    foreach (DeviceStatus status in group)
                    {
                        log.Info($"\tDeviceId: {status.DeviceId} HostName: {status.HostName} BoardSerial: {status.BoardSerial}");
                    }
                }
            }

            var result = groups.Where(g => g.Count() == 1).Select(g => g.First()).ToArray();
            return result;
        }
    }
}
