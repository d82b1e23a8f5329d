/*
 * Converts controller device and client records into access-point models. Clients are first
 * grouped by their parent access point's MAC address. For each device, up to two channels are
 * built from the device's 2.4 GHz and 5 GHz channel numbers and airtime. Each client that reports
 * a channel is attached to one of them. The channels are then placed into an access-point model
 * along with traffic counters and an up or down state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Ralnovex.Agent.Driver.WiFi.Ruckus.Api.v9.Dto;
using Ralnovex.Agent.Driver.WiFi.Ruckus.Models;

namespace Ralnovex.Agent.Driver.WiFi.Ruckus.Api.v9
{
    public static class ModelBuilder
    {
        /// <summary>
        /// Convert a Device DTO to an access point/channel model.
        /// </summary>
        /// <param name="device">Device to convert</param>
        /// <param name="clients">Clients for device</param>
        /// <returns>Model</returns>
        public static RuckusAccessPoint ToModel(DeviceDto device, IList<ClientDto> clients)
        {
            // Channels are built first because the access-point model takes the finished channel
            // list.
            IEnumerable<Channel> channels = ToChannelsModel(device, clients);
            RuckusAccessPoint accessPoint = ToAccessPointModel(device, channels);

            return accessPoint;
        }

        /// <summary>
        /// Group instances of <see cref="ClientDto"/> by associated parent MAC Address.
        /// </summary>
        /// <param name="clients">List</param>
        /// <returns>Dictionary</returns>
        public static Dictionary<PhysicalAddress, List<ClientDto>> ToClientsByAccessPoint(IEnumerable<ClientDto> clients)
        {
            // PhysicalAddress compares by its bytes, so equal addresses from different objects
            // fall into one group. Dictionary keys can't be null, so every client needs an ApMac.
            return clients.
                GroupBy(client => client.ApMac).
                ToDictionary(group => group.Key, group => group.ToList());
        }

        private static Channel CreateChannel(int? number, int? utilization)
        {
            // A missing, zero or negative channel number returns null, which leaves that radio
            // out. A missing utilization becomes 0.
            if (!number.HasValue || number <= 0) return null;

            var channel = new Channel()
            {
                Clients = new List<RuckusClient>(),
                Number = number.Value,
                Ssid = string.Empty,
                Utilization = utilization.GetValueOrDefault()
            };

            return channel;
        }

        private static RuckusAccessPoint ToAccessPointModel(DeviceDto device, IEnumerable<Channel> channels)
        {
            var accessPoint = new RuckusAccessPoint()
            {
                Channels = channels,
                Congestion = 0,
                Cpu = 0,
                Identifier = device.ApMac.ToString(),
                Location = device.Location,
                Model = device.Model,
                Name = device.DeviceName,
                Serial = device.Serial,
                State = device.Status == DeviceState.Online || device.Status == DeviceState.Flagged ?
                 AccessPointState.Up : AccessPointState.Down,
                Traffic = new Traffic(device.Rx.GetValueOrDefault(), device.Tx.GetValueOrDefault()),
            };

            return accessPoint;
        }

        private static IEnumerable<Channel> ToChannelsModel(DeviceDto device, IEnumerable<ClientDto> clients)
        {
            var channel24G = CreateChannel(device.Channel24GValue, device.Airtime24G);
            var channel5G = CreateChannel(device.Channel50GValue, device.Airtime5G);

            foreach (ClientDto client in clients.Where((client) => client.Channel != null))
            {
                // Channels 1 to 14 go to the 2.4 GHz radio and higher numbers go to 5 GHz; for
                // example, 6 goes to 2.4 GHz and 36 to 5 GHz. If that radio was not created, the
                // null checks skip the client. The cast holds because CreateChannel always stores
                // a List<RuckusClient>.
                Channel relevant = client.Channel <= 14 ? channel24G : channel5G;
                ((List<RuckusClient>)relevant?.Clients)?.Add(ToClientModel(client));
            }

            // The result holds zero, one or two channels, with 2.4 GHz before 5 GHz when both
            // exist.
            var channels = new List<Channel>();
            if (channel24G != null)
            {
                channel24G.Ssid = string.Empty;
                channels.Add(channel24G);
            }

            if (channel5G != null)
            {
                channel5G.Ssid = string.Empty;
                channels.Add(channel5G);
            }

            return channels;
        }

        private static RuckusClient ToClientModel(ClientDto client)
        {
            var clientModel = new RuckusClient()
            {
                BssId = client.Bssid,
                IPAddress = client.IpAddress,
                MacAddress = client.ClientMac,
                Name = client.Hostname,
                SignalNoiseRatio = client.Snr != null ? (float)client.Snr : null,
                Traffic = new Traffic(client.RxBytes, client.TxBytes)
            };

            return clientModel;
        }
    }
}
