/*
 * Converts controller device and client DTOs into access point models whose channels hold grouped
 * clients. Each device becomes one UbiquitiAccessPoint, and its radio table stats are flattened
 * into utilization values keyed by AP MAC and channel. Clients are grouped by AP MAC and then by
 * channel. Each channel group becomes a Channel that looks up its utilization and maps its
 * clients. The per-AP channel lists are keyed by the MAC's string form and attached to access
 * points whose Identifier is built the same way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0.Dto;
using Ralnovex.Agent.Driver.WiFi.Ubiquiti.Models;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0
{
    public static class ModelBuilder
    {
        /// <summary>
        /// Converts device and client responses final usable model.
        /// </summary>
        /// <param name="devices">The devices (Access Points).</param>
        /// <param name="clients">The clients.</param>
        /// <returns>Converts the ubiquiti device and client response to Ubiquiti specific models.</returns>
        public static IList<UbiquitiAccessPoint> ToModel(IEnumerable<DeviceDto> devices, IEnumerable<ClientDto> clients)
        {
            // ToList to prevent multiple enumeration
            var devicesList = devices.ToList();
            // Builds one entry per radio, tagged with its device's MAC; devices without
            // RadioTableStats add nothing. This query is lazy and first runs inside
            // ToChannelsModel, where each device may report a channel only once because
            // ToDictionary throws on a repeated key.
            var channels = devicesList.Where(d => d.RadioTableStats != null)
                                      .SelectMany(collectionSelector: d => d.RadioTableStats,
                                                  resultSelector: (d, r) => new ChannelDto()
                                                  {
                                                      ApMac = d.Mac,
                                                      Channel = r.Channel,
                                                      Utilization = r.UtilizationTotal
                                                  });
            // Channels starts null here and is filled in the loop below, once the client grouping
            // exists.
            var accessPoints = devicesList.Select(ToAccessPointModel).ToList();
            var clientChannels = ToChannelsModel(clients, channels);

            foreach (var ap in accessPoints)
            {
                // Identifier is device.Mac.ToString(), the same text used as the dictionary key,
                // so each AP finds the clients grouped under its MAC.
                clientChannels.TryGetValue(ap.Identifier, out var channelMap);
                // An AP with no clients gets an empty list rather than null, even when its radios
                // report utilization, because channels come only from client groups.
                channelMap = channelMap ?? new List<IChannel>();
                ap.Channels = channelMap;
            }

            return accessPoints;
        }

        /// <summary>
        /// Cpu is converted with the invariant culture and rounded by Convert.ToInt32, so 12.6
        /// gives 13 and 12.5 gives 12. Missing byte counts and uptime become zero, and Name falls
        /// back to the MAC text.
        /// </summary>
        private static UbiquitiAccessPoint ToAccessPointModel(DeviceDto device)
        {
            return new UbiquitiAccessPoint()
                   {
                       Channels = null,
                       Congestion = 0,
                       Cpu = device.SystemStats != null ? Convert.ToInt32(Convert.ToDouble(device.SystemStats.Cpu, CultureInfo.InvariantCulture)) : 0,
                       Identifier = device.Mac.ToString(),
                       Location = string.Empty,
                       Model = device.Model,
                       Name = device.Name ?? device.Mac.ToString(),
                       Serial = device.Serial,
                       State = GetAccessPointState(device),
                       Traffic = new Traffic(device.RxBytes ?? 0, device.TxBytes ?? 0),
                       Uptime = TimeSpan.FromSeconds(device.Uptime ?? 0)
                   };
        }

        /// <summary>
        /// Get the <see cref="AccessPointState" /> based on the <see cref="DeviceDto"/>.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>The converted <see cref="AccessPointState"/> from the given <see cref="DeviceDto"/> object.</returns>
        private static AccessPointState GetAccessPointState(DeviceDto device)
        {
            // Connected-but-disabled is checked first so that it yields OutOfService rather than
            // Up.
            if (device.State == DeviceState.Connected && device.Disabled)
            {
                return AccessPointState.OutOfService;
            }

            // When the Ubiquiti API reports that device is not connected, it is considered done for.
            if (device.State != DeviceState.Connected)
            {
                return AccessPointState.Down;
            }

            return AccessPointState.Up;
        }

        /// <summary>
        /// The result has an entry only for APs with at least one client.
        /// </summary>
        private static IDictionary<string, IList<IChannel>> ToChannelsModel(
            IEnumerable<ClientDto> clients,
            IEnumerable<ChannelDto> apChannel)
        {
            // The channel is cast to int? so the key type matches the nullable channel keys used
            // when grouping clients.
            var utilization = apChannel.ToDictionary(
                                            keySelector: c => Tuple.Create(c.ApMac, (int?)c.Channel),
                                            elementSelector: c => c.Utilization);

            // Three clients on one AP, two on channel 36 and one on channel 6, give that AP two
            // Channel entries.
            var results = clients
                          .GroupBy(keySelector: client => client.ApMac)
                          .Select(deviceGroup => new
                                                   {
                                                       ApMac = deviceGroup.Key,
                                                       Channels = (IList<IChannel>)deviceGroup
                                                                  .GroupBy(keySelector: d => d.Channel)
                                                                  .Select(channelGrouping => ToChannel(
                                                                              deviceGroup.Key,
                                                                              channelGrouping,
                                                                              utilization))
                                                                  .ToList()
                                                   })
                          .ToDictionary(
                              keySelector: channelGroup => channelGroup.ApMac.ToString(),
                              elementSelector: channelGroup => channelGroup.Channels);

            return results;
        }

        private static IChannel ToChannel(
            System.Net.NetworkInformation.PhysicalAddress apMac,
            IGrouping<int?, ClientDto> channelGrouping,
            IDictionary<Tuple<System.Net.NetworkInformation.PhysicalAddress, int?>, int> channelUtilization)
        {
            // Tuple keys compare their components, and PhysicalAddress compares its bytes, so MACs
            // from devices and from clients match.
            var utilizationKey = Tuple.Create(apMac, channelGrouping.Key);

            // A null client channel becomes number 0. Utilization is 0 when no radio of this AP
            // reports the channel.
            var model = new Channel()
                        {
                            Ssid = string.Empty,
                            Number = channelGrouping.Key ?? 0,
                            Utilization = channelUtilization.TryGetValue(utilizationKey, out var itil) ? itil : 0,
                            Clients = channelGrouping.Select(ToClient).ToList()
                        };

            return model;
        }

        /// <summary>
        /// A signal of -60 and noise of -95 give a ratio of 35.
        /// </summary>
        private static UbiquitiClient ToClient(ClientDto client)
        {
            return new UbiquitiClient()
                   {
                       BssId = client.Bssid,
                       IPAddress = client.IpAddress,
                       MacAddress = client.Mac,
                       Name = client.Hostname,
                       SignalNoiseRatio = client.Signal - client.Noise,
                       Traffic = new Traffic(client.RxBytes, client.TxBytes),
                       ConnectionTime = TimeSpan.FromSeconds(client.Uptime)
                   };
        }

    }
}
