/*
 * Builds a fresh FortiManager model from the manager's device list in two passes, each run through
 * TaskLimiter at the configured concurrency. The first pass puts every device's system-interface
 * addresses into a shared bag and its available interfaces into a per-device uplink dictionary.
 * Between the passes, the uplink addresses become a map from address to device name. The second
 * pass gives each device the full address list, that map and its own uplinks. From these it
 * attaches interfaces, tunnels and performance tests as the manager's options ask.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.Fortinet.Api;
using Ralnovex.Driver.Fortinet.Api.Dto;
using Ralnovex.Driver.Tasks;

namespace Ralnovex.Driver.Fortinet.SdWan
{
    /// <summary>
    /// Discovers the FortiGates of the manager's administrative domain: each device with its WAN
    /// uplinks, its tunnels to the other devices of the domain and the health-check tests of
    /// their members, as ModelMapper maps them.
    /// </summary>
    internal sealed class Discovery : Ralnovex.Driver.Discovery.Discovery
    {
        private readonly FortiManager manager;
        private readonly IFortinetApi api;
        private readonly Authenticator authenticator;
        /// <summary>
        /// Guards Dispose so that the base and the API are disposed only once.
        /// </summary>
        private bool disposed;

        public Discovery(FortiManager manager, IFortinetApi api)
            : base(manager.Name)
        {
            this.manager = manager ?? throw new ArgumentNullException(nameof(manager));
            this.api = api ?? throw new ArgumentNullException(nameof(api));
            authenticator = new Authenticator(api);
        }

        public override void Dispose()
        {
            if (disposed)
            {
                return;
            }

            base.Dispose();
            api.Dispose();
            disposed = true;
        }

        /// <summary>
        /// Logs out once discovery has stopped.
        /// </summary>
        protected override Task OnDiscoveryStoppedAsync() => authenticator.LogoutAsync();

        /// <summary>
        /// Null (nothing discovered this time) when the manager refuses the login.
        /// </summary>
        protected override async Task<IDevice> DiscoverAsync(CancellationToken cancellationToken)
        {
            if (!await authenticator.LoginAsync(cancellationToken))
            {
                return null;
            }

            // The raw devices response is kept, because MapTunnels also takes it alongside the
            // mapped devices.
            var devicesResponse = await api.GetDevicesAsync(cancellationToken);
            var devices = ModelMapper.Map(devicesResponse).ToList();
            // Without a configured vdom, "root" is used.
            var vdom = manager.Vdom ?? "root";
            // MaxConcurrentRequests counts only when it is above zero; null, 0 or a negative value
            // falls back to FortinetApi.DefaultConcurrency.
            var concurrency = manager.MaxConcurrentRequests > 0 ? manager.MaxConcurrentRequests.Value : FortinetApi.DefaultConcurrency;

            // Every device's addresses first: a tunnel's destination is the device that owns its
            // gateway address.
            var addresses = new ConcurrentBag<DeviceAddress>();
            var uplinks = new ConcurrentDictionary<string, List<Network.NetworkInterface>>();
            // A FortiGate that does not answer through the manager is discovered without its
            // uplinks, tunnels and tests rather than failing the others.
            await TaskLimiter.RunAsync(devices, concurrency, async (device, token) =>
            {
                // The empty list is stored before any call, so a device whose interfaces fail
                // still has an entry. The address-map loop and the second pass therefore do not
                // throw KeyNotFoundException for it.
                uplinks[device.Id] = new List<Network.NetworkInterface>();
                try
                {
                    foreach (var address in ModelMapper.MapDeviceIp(device.Name, await api.GetSystemInterfacesAsync(device.Name, vdom, token)))
                    {
                        addresses.Add(address);
                    }

                    // Uplinks are read for every device whatever IncludeInterfaces says, because
                    // they feed the address map; they are attached to the device only later, when
                    // that option is on.
                    uplinks[device.Id] = ModelMapper.Map(await api.GetAvailableInterfacesAsync(device.Name, vdom, null, 60, token), device.Host.Serial).ToList();
                }
                catch (FortinetApiException exception)
                {
                    log.WarnFormat("Could not read the interfaces of '{0}': {1}", device.Name, exception.Message);
                }
            }, cancellationToken);

            // Maps each uplink address to its device name. Uplinks without an address are skipped,
            // and an address found on two devices ends up with the later device in the list.
            var interfaceMapping = new Dictionary<string, string>();
            foreach (var device in devices)
            {
                foreach (var address in uplinks[device.Id].Where(uplink => !string.IsNullOrEmpty(uplink.Address)).Select(uplink => uplink.Address))
                {
                    interfaceMapping[address] = device.Name;
                }
            }

            // A list of the bag, taken once the first pass has finished, so that every device sees
            // the same addresses.
            var allAddresses = addresses.ToList();
            await TaskLimiter.RunAsync(devices, concurrency, async (device, token) =>
            {
                try
                {
                    // A failure partway leaves the device with whatever it already gained, such as
                    // uplinks added before the tunnel calls.
                    await DiscoverLinksAsync(device, vdom, allAddresses, devicesResponse, interfaceMapping, uplinks[device.Id], token);
                }
                catch (FortinetApiException exception)
                {
                    log.WarnFormat("Could not read the tunnels of '{0}': {1}", device.Name, exception.Message);
                }
            }, cancellationToken);

            // A new model carrying the manager's id, name and host and holding the discovered
            // devices; the configured manager object itself is not filled in.
            var model = new FortiManager(manager.Id) { Name = manager.Name, Host = manager.Host };
            model.Children.Add(devices);
            return model;
        }

        /// <summary>
        /// The device's uplinks, and its tunnels and their tests, as the manager's options select.
        /// </summary>
        private async Task DiscoverLinksAsync(FortinetEdgeDevice device, string vdom, List<DeviceAddress> addresses, DevicesResponse devicesResponse,
            IReadOnlyDictionary<string, string> interfaceMapping, List<Network.NetworkInterface> uplinks, CancellationToken token)
        {
            if (manager.IncludeInterfaces)
            {
                device.Interfaces.AddRange(uplinks);
            }

            if (manager.IncludeTunnels)
            {
                // Tunnels come from a second read of the available interfaces, this one filtered,
                // combined with the IPsec interfaces, every device address and the address map.
                var interfaces = await api.GetAvailableInterfacesAsync(device.Name, vdom, new AvailableInterfacesFilter(true, vdom), 60, token);
                var ipsecInterfaces = ModelMapper.Map(await api.GetVpnIpsecInterfacesAsync(device.Name, vdom, token));
                device.Tunnels.AddRange(ModelMapper.MapTunnels(device.Name, interfaces, ipsecInterfaces, addresses, devicesResponse, interfaceMapping));
            }

            // Tests are read only when tunnels are included, tests are wanted and the device has
            // at least one tunnel; otherwise the health-check call is not made.
            if (manager.IncludeTunnels && manager.IncludePerformanceTests && device.Tunnels.Count > 0)
            {
                var healthChecks = ModelMapper.Map(await api.GetDeviceWanHealthCheckAsync(device.Name, vdom, null, 60, token));
                foreach (var tunnel in device.Tunnels)
                {
                    // The tunnel's Tag is split on commas into member names.
                    var members = tunnel.Tag.Split(',');
                    foreach (var healthCheck in healthChecks)
                    {
                        // Every health check is offered to every tunnel, with the tunnel's members
                        // and the health check's key as its name.
                        tunnel.PerformanceTests.AddRange(ModelMapper.MapPerformanceTests(healthCheck.Value, members, new WanProfileHealthCheckData { Name = healthCheck.Key }));
                    }
                }
            }
        }
    }
}
