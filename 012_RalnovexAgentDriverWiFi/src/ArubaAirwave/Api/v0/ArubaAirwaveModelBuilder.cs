namespace Ralnovex.Agent.Driver.WiFi.ArubaAirwave.Api.v0
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;
    using Models;

    using Dto;

    using Contracts;

    /// <summary>
    /// Model builder for the Aruba Airwave access points (aka Radios)
    /// </summary>
    public static class ArubaAirwaveModelBuilder
    {
        /// <summary>
        /// Builds the model.
        /// </summary>
        /// <param name="devices">The devices.</param>
        /// <returns></returns>
        public static IList<AirubaAirwaveAccessPoint> ToModel(IEnumerable<AccessPointDto> devices)
        {
            // The input is enumerated once, here. The result keeps one access point per input
            // device, in input order.
            var accessPoints = devices.ToList();
            var aps = new List<AirubaAirwaveAccessPoint>();

            foreach (var ap in accessPoints)
            {
                var model = ToAccessPoint(ap);
                // Radios with a negative display channel are dropped. The rest are sorted
                // ascending, so the first channel is the lowest channel number.
                var radios = ap.Radios.Where(r => r.DisplayChannel >= 0).OrderBy(r => r.DisplayChannel);

                var channels = new List<Channel>();

                foreach (var radio in radios)
                {
                    var channel = ToChannel(radio, 0);
                    channels.Add(channel);
                }

                // The endpoint gives only a per-device client count, so every client is put on the
                // lowest channel. For example, ClientCount 3 gives that channel three clients and
                // the others none.
                if (channels.Count() > 0 && ap.ClientCount > 0)
                {
                    channels.FirstOrDefault().Clients = CreateClients(ap.ClientCount);
                }

                // This replaces the null Channels set in ToAccessPoint. An access point with no
                // usable radios gets an empty list.
                model.Channels = channels;

                aps.Add(model);
            }

            return aps;
        }

        /// <summary>
        /// Stub Client
        /// </summary>
        /// <remarks>
        /// Client details are not implemented for Aruba Airwave
        /// </remarks>
        private static readonly ArubaClient client = CreateClient();

        /// <summary>
        /// Creates a new client
        /// </summary>
        /// <returns></returns>
        private static ArubaClient CreateClient()
        {
            return new ArubaClient
            {
                MacAddress = PhysicalAddress.None,
                Traffic = new Traffic(0L, 0L)
            };
        }

        /// <summary>
        /// Maps an Aruba Airwave device to an access point
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        private static AirubaAirwaveAccessPoint ToAccessPoint(AccessPointDto device)
        {
            // Identifier is the LAN MAC. Name falls back to the LAN MAC when the device name is
            // null or empty. Uptime is read as seconds, so 3600 becomes one hour.
            var ap = new AirubaAirwaveAccessPoint
            {
                Channels = null,
                Congestion = 0,
                Cpu = 0,
                Identifier = device.LanMac,
                Location = device.Folder.ToString(),
                Model = device.Model.ToString(),
                Name = string.IsNullOrEmpty(device.Name) ? device.LanMac.ToString() : device.Name,
                Serial = device.SerialNumber,
                State = GetAccessPointState(device),
                Traffic = new Traffic(0L, 0L),
                Uptime = System.TimeSpan.FromSeconds(device.Uptime)
            };

            return ap;
        }

        /// <summary>
        /// Gets the state of the access point.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns></returns>
        private static AccessPointState GetAccessPointState(AccessPointDto device)
        {
            // Planned maintenance takes precedence. A device in maintenance is OutOfService even
            // when it is also down.
            if (device.PlannedMaintenanceMode)
            {
                return AccessPointState.OutOfService;
            }

            if (!device.IsUp)
            {
                return AccessPointState.Down;
            }

            return AccessPointState.Up;
        }

        /// <summary>
        /// Creates the clients.
        /// </summary>
        /// <param name="clientCount">The client count.</param>
        /// <returns></returns>
        private static IEnumerable<IClient> CreateClients(int clientCount)
        {
            // All entries are the same shared stub instance, which has no MAC and zero traffic.
            // For example, a count of 4 yields four references to one object.
            return Enumerable.Repeat(client, clientCount);
        }

        /// <summary>
        /// Maps a radio to a channel
        /// </summary>
        /// <param name="radio">The radio.</param>
        /// <param name="clientCount">The client count</param>
        /// <returns></returns>
        /// <remarks>
        /// No client details or SSID are available with the Aruba Airwave Endpoint.
        /// </remarks>
        private static Channel ToChannel(RadioDto radio, int clientCount)
        {
            // Every channel starts with no SSID, zero utilization and no clients. Clients are only
            // set later on the first channel by ToModel.
            var channel = new Channel
            {
                Ssid = string.Empty,
                Number = radio.DisplayChannel,
                Utilization = 0,
                Clients = new List<ArubaClient>()
            };

            return channel;
        }
    }
}
