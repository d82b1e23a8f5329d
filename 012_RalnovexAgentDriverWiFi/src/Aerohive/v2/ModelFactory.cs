/*
 * Converts Aerohive device and client responses into AerohiveAccessPoint models. Each device
 * becomes one access point. Clients are grouped first by DeviceId and then by Ssid into channels,
 * and each access point receives the channel list stored under its own DeviceId.
 */
using System.Collections.Generic;
using System.Linq;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Clients;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Devices;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Models;
using Ralnovex.Agent.Driver.WiFi.Contracts;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive.v2
{
    /// <summary>
    /// Contains methods used to create <see cref="AerohiveAccessPoint"/> model from Aerohive response DTO's.
    /// </summary>
    internal static class ModelFactory
    {
        /// <summary>
        /// Maps the <see cref="ListDevicesResponse"/> and <see cref="ListClientsResponse"/> collections to <see cref="AerohiveAccessPoint"/> collection.
        /// </summary>
        /// <param name="devices"></param>
        /// <param name="clients"></param>
        /// <returns></returns>
        public static IList<AerohiveAccessPoint> ToModel(IEnumerable<ListDevicesResponse> devices,
            IEnumerable<ListClientsResponse> clients)
        {
            List<AerohiveAccessPoint> accessPoints = devices.Select(ToAccessPoint).ToList();
            IDictionary<long, IList<IChannel>> channelMapping = ToChannelMapping(clients);

            foreach (AerohiveAccessPoint accessPoint in accessPoints)
            {
                // TryGetValue leaves channels null when no client reported this DeviceId. The ??
                // turns that into an empty list, so Channels is never null after ToModel.
                channelMapping.TryGetValue(accessPoint.DeviceId, out IList<IChannel> channels);
                accessPoint.Channels = channels ?? new List<IChannel>();
            }

            return accessPoints;
        }

        private static AerohiveAccessPoint ToAccessPoint(ListDevicesResponse device)
        {
            // Values the device response does not supply, such as Cpu, Congestion, Location and
            // Uptime, are set to zero or null. Channels stays null until ToModel fills it, and
            // State is Up only when the device reports Connected.
            AerohiveAccessPoint accessPoint = new AerohiveAccessPoint
            {
                Channels = null,
                Congestion = 0,
                Cpu = 0,
                DeviceId = device.DeviceId,
                Identifier = device.MacAddress.ToString(),
                Location = null,
                Model = device.Model,
                Serial = device.SerialId,
                State = device.Connected ? AccessPointState.Up : AccessPointState.Down,
                Name = device.HostName,
                Uptime = null
            };

            return accessPoint;
        }

        private static IDictionary<long, IList<IChannel>> ToChannelMapping(IEnumerable<ListClientsResponse> clients)
        {
            // Example: clients on device 5 with Ssids A, A and B give two channels under key 5, A
            // with two clients and B with one. ToDictionary cannot meet duplicate keys, because
            // GroupBy already made each DeviceId unique.
            var result = clients
                .GroupBy(client => client.DeviceId)
                .Select(deviceGrouping => new
                {
                    deviceGrouping.Key,
                    Channels = deviceGrouping
                        .GroupBy(d => d.Ssid)
                        .Select(channelGrouping => new Channel
                        {
                            Ssid = channelGrouping.Key,
                            Number = 0,
                            Utilization = 0,
                            Clients = channelGrouping.Select(ToClient).ToList()
                        })
                        .ToList<IChannel>()
                })
                .ToDictionary(x => x.Key, x => (IList<IChannel>)x.Channels);
            return result;
        }

        /// <summary>
        /// Usage is passed as the first Traffic value, and the second is always 0.
        /// </summary>
        private static AerohiveClient ToClient(ListClientsResponse client) =>
            new AerohiveClient
            {
                ClientId = client.ClientId,
                IPAddress = client.IP,
                MacAddress = client.ClientMac,
                Name = client.HostName,
                SignalNoiseRatio = client.Snr,
                Traffic = new Traffic(client.Usage, 0)
            };
    }
}
