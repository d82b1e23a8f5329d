/*
 * Maps Meraki v1 DTOs onto the driver's access point and client models, then attaches clients to
 * access points. Each device with its status and each network client is converted on its own. The
 * list overload then groups clients by their recent device serial and gives each access point one
 * channel holding its clients.
 */
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Ralnovex.Agent.Driver.WiFi.Meraki.Models;
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using System.Collections.Generic;
using System.Linq;

namespace Ralnovex.Agent.Driver.WiFi.Meraki.v1
{
    /// <summary>
    /// Creates models used by the driver to build access points.
    /// </summary>
    internal static class ModelBuilder
    {
        public static IList<MerakiAccessPoint> ToModel(IList<MerakiAccessPoint> accessPoints, IList<MerakiClient> clients)
        {
            // ToDictionary throws if any client's DeviceSerial is null, so every client needs one.
            var clientsByDeviceSerial = clients
                .GroupBy(client => client.DeviceSerial, client => client)
                .ToDictionary(group => group.Key, group => group.Cast<Client>().ToList());

            foreach (var accessPoint in accessPoints)
            {
                // An access point whose serial matches no client gets an empty client list instead
                // of null.
                clientsByDeviceSerial.TryGetValue(accessPoint.Serial, out var apClients);

                // One channel numbered 0, with an empty SSID and zero utilization, holds all of
                // the access point's clients.
                var channel = new Channel
                {
                    Clients = apClients ?? new List<Client>(),
                    Number = 0,
                    Ssid = string.Empty,
                    Utilization = 0,
                };

                // This replaces any channels already set on the passed-in access points, which are
                // changed in place and then returned.
                accessPoint.Channels = new List<IChannel>
                {
                    channel
                };
            }

            return accessPoints;
        }

        public static MerakiAccessPoint ToModel(DeviceDto device, DeviceStatusDto status)
        {
            // Identifier is the MAC address, a null or empty name falls back to it, and every
            // status other than Online maps to Down.
            var accessPoint = new MerakiAccessPoint
            {
                NetworkId = device.NetworkId,
                Channels = null,
                Cpu = 0,
                Identifier = device.MacAddress.ToString(),
                Location = device.Address ?? string.Empty,
                Model = device.Model ?? string.Empty,
                Name = !string.IsNullOrEmpty(device.Name) ? device.Name : device.MacAddress.ToString(),
                Serial = device.Serial,
                State = status.Status == DeviceStatus.Online ? AccessPointState.Up : AccessPointState.Down,
                Traffic = Traffic.None,
                Uptime = null
            };
            return accessPoint;
        }

        public static MerakiClient ToModel(NetworkClientDto client)
        {
            // A missing Usage yields Traffic.None rather than a null Traffic.
            var clientTraffic = client.Usage != null
                ? Traffic.FromKiB(client.Usage.Received, client.Usage.Sent).Reverse()
                : Traffic.None;

            var item = new MerakiClient
            {
                Id = client.Id,
                DeviceSerial = client.RecentDeviceSerial,
                IPAddress = client.IP,
                MacAddress = client.MacAddress,
                Name = !string.IsNullOrEmpty(client.Description) ? client.Description : client.MacAddress.ToString(),
                SignalNoiseRatio = null,
                Traffic = clientTraffic
            };
            return item;
        }
    }
}
