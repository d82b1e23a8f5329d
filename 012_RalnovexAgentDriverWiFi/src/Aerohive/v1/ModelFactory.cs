/*
 * Turns Aerohive v1 device and client responses into the shared WiFi model. ToAccessPoints joins
 * device list and detail responses by DeviceId into access points. ToChannelMapping joins client
 * list and detail responses by ClientId and groups them per device into channels carrying clients
 * and utilization. ToModel then attaches each device's channel list to its access point. No state
 * is kept between calls; all data moves through arguments and return values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Clients;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1.Dto.Devices;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Models;
using Ralnovex.Agent.Driver.WiFi.Contracts;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive.v1
{
    internal static class ModelFactory
    {
        public static List<AerohiveAccessPoint> ToAccessPoints(
            IEnumerable<ListDevicesResponse> deviceList,
            IEnumerable<DeviceDetailsResponse> deviceDetails)
        {
            if (deviceList == null)
            {
                throw new ArgumentNullException("deviceList");
            }

            if (deviceDetails == null)
            {
                throw new ArgumentNullException("deviceDetails");
            }

            // This is an inner join, so a device missing from either sequence yields no access
            // point, and a DeviceId repeated on both sides yields one access point per matching
            // pair.
            var combinedItems = deviceList.Join(deviceDetails,
                   listItem => listItem.DeviceId,
                   detailItem => detailItem.DeviceId,
                   (listItem, detailItem) => new {listItem, detailItem});

            return combinedItems.Select(device => ToAccessPoint(device.listItem, device.detailItem)).ToList();
        }

        /// <summary>
        /// Keys are device ids with at least one joined client; devices without clients get no
        /// entry, which ToModel turns into an empty channel list.
        /// </summary>
        public static Dictionary<long, IList<IChannel>> ToChannelMapping(
            IEnumerable<ListClientsResponse> clientList,
            IEnumerable<ClientDetailsResponse> clientDetails,
            IDictionary<long, Dictionary<RadioBand, int>> channelUtilization)
        {
            if (clientList == null)
            {
                throw new ArgumentNullException("clientList");
            }

            if (clientDetails == null)
            {
                throw new ArgumentNullException("clientDetails");
            }

            if (channelUtilization == null)
            {
                throw new ArgumentNullException("channelUtilization");
            }

            var combinedItems = clientList.Join(clientDetails,
                listItem => listItem.ClientId,
                detailItem => detailItem.ClientId,
                (listItem, detailItem) => new {listItem, detailItem});

            // Example: device 7 with two clients on SSID A channel 36 and one on SSID A channel 1
            // maps to two channels holding two clients and one client.
            var deviceChannelMapping = combinedItems
                .GroupBy(client => client.listItem.DeviceId)
                .Select(deviceGrouping =>
                {
                    // The anonymous key compares Ssid and RadioChannel by value, so the same
                    // channel number under two SSIDs becomes two channel entries, each with the
                    // same looked-up utilization.
                    var channels = deviceGrouping.GroupBy(d => new { d.listItem.Ssid, d.detailItem.RadioChannel })
                        .Select(channelGrouping =>
                        {
                            return new Channel()
                            {
                                Ssid = channelGrouping.Key.Ssid,
                                Number = channelGrouping.Key.RadioChannel,
                                Utilization = GetChannelUtilization(deviceGrouping.Key, channelGrouping.Key.RadioChannel, channelUtilization),
                                Clients = channelGrouping.Select(client => ToClient(client.listItem)).ToList()
                            };
                        });

                    IList<IChannel> channelList = channels.ToList<IChannel>();
                    return new { deviceId = deviceGrouping.Key, channels = channelList };
                });

            // GroupBy guarantees one entry per DeviceId, so ToDictionary meets no duplicate keys
            // here.
            return deviceChannelMapping.ToDictionary(x => x.deviceId, x => x.channels);
        }

        public static void ToModel(List<AerohiveAccessPoint> accessPoints, Dictionary<long, IList<IChannel>> channels)
        {
            if (accessPoints == null)
            {
                throw new ArgumentNullException("accessPoints");
            }

            if (channels == null)
            {
                throw new ArgumentNullException("channels");
            }

            foreach (var accessPoint in accessPoints)
            {
                // Overwrites the empty list set in ToAccessPoint; devices absent from the mapping
                // get a fresh empty list rather than null.
                accessPoint.Channels = channels.TryGetValue(accessPoint.DeviceId, out var channelList) ? channelList : new List<IChannel>();
            }
        }

        /// <summary>
        /// Returns 0 when the utilization map is null, has no entry for the device, or has no value
        /// for the band that GetRadioBand derives from the channel number.
        /// </summary>
        private static int GetChannelUtilization(long deviceId, int radioChannel, IDictionary<long, Dictionary<RadioBand, int>> deviceUtilization)
        {
            if (deviceUtilization == null || !deviceUtilization.TryGetValue(deviceId, out var radioBands))
            {
                return 0;
            }

            var radioBand = radioChannel.GetRadioBand();

            if (!radioBands.TryGetValue(radioBand, out var utilizationValue))
            {
                return 0;
            }

            return utilizationValue;
        }

        /// <summary>
        /// Congestion is fixed at 0, CPU falls back to 0 when details lack it, Location and Uptime
        /// stay null, and State follows the Connected flag.
        /// </summary>
        private static AerohiveAccessPoint ToAccessPoint(ListDevicesResponse listItem,
            DeviceDetailsResponse detailItem)
        {
            return new AerohiveAccessPoint
            {
                Channels = new List<IChannel>(),
                Congestion = 0,
                Cpu = detailItem.CpuUsage ?? 0,
                DeviceId = listItem.DeviceId,
                Identifier = listItem.MacAddress.ToString(),
                Location = null,
                Model = listItem.Model,
                Serial = listItem.SerialId,
                State = listItem.Connected ? AccessPointState.Up : AccessPointState.Down,
                Name = listItem.HostName,
                Uptime = null
            };
        }

        /// <summary>
        /// Uses only the list response; Usage is the first Traffic value and the second is always
        /// 0.
        /// </summary>
        private static AerohiveClient ToClient(ListClientsResponse listItem)
        {
            return new AerohiveClient
            {
                ClientId = listItem.ClientId,
                IPAddress = listItem.IP,
                MacAddress = listItem.ClientMac,
                Name = listItem.HostName,
                SignalNoiseRatio = listItem.Snr,
                Traffic = new Traffic(listItem.Usage, 0)
            };
        }
    }
}
