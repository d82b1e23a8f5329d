/*
 * Helpers over the WiFi contract types: they classify channel numbers into radio bands, find peak
 * channel utilization per band, and write access points with their channels and clients to the
 * debug log. GetMaxUtilization uses the channel overload of GetRadioBand, which defers to the
 * integer overload, so every band decision comes from one threshold. Both Write overloads return
 * at once unless debug logging is on, and the list overload logs each access point through the
 * single one.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Ralnovex.Agent.Driver.WiFi.Contracts
{
    public static class WiFiExtensions
    {
        /// <summary>
        /// Returns the maximum utilization of channels within the specified <paramref name="radioBand"/>.
        /// </summary>
        public static int GetMaxUtilization(this IAccessPoint accessPoint, RadioBand radioBand)
        {
            if (accessPoint is null)
            {
                throw new ArgumentNullException();
            }

            // IsDefined rejects casts such as (RadioBand)99 before any channel is inspected.
            if (!Enum.IsDefined(typeof(RadioBand), radioBand))
            {
                throw new InvalidEnumArgumentException(nameof(radioBand), (int)radioBand, typeof(RadioBand));
            }

            if (accessPoint.Channels is null)
            {
                return 0;
            }

            // DefaultIfEmpty makes a band with no channels yield 0 instead of letting Max throw;
            // for example, channels 1 (40), 6 (70) and 36 (90) give 70 for 2.4 GHz.
            var maxUtilization = accessPoint.Channels
                .Where(channel => channel.GetRadioBand() == radioBand)
                .Select(channel => channel.Utilization)
                .DefaultIfEmpty()
                .Max();
            return maxUtilization;
        }

        /// <summary>
        /// Returns the radio band the channel is a member of.
        /// </summary>
        public static RadioBand GetRadioBand(this IChannel channel)
        {
            if (channel is null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            return GetRadioBand(channel.Number);
        }

        /// <summary>
        /// Returns the band of frequencies the channel number is a member of.
        /// </summary>
        public static RadioBand GetRadioBand(this int channelNumber)
        {
            // Channel 14 and every lower number, including 0 and negatives, count as 2.4 GHz, and
            // 15 and above count as 5 GHz. For example, 11 gives 2.4 GHz and 36 gives 5 GHz, while
            // the Meraki channel 0 lands in 2.4 GHz.
            var radioBand = channelNumber <= 14 ? RadioBand.Band2400MHz : RadioBand.Band5000MHz;
            return radioBand;
        }

        /// <summary>
        /// Writes the specified <see cref="IEnumerable{IAccessPoint}"/> to the specified <see cref="ILog"/>.
        /// </summary>
        public static void Write(this ILog log, IEnumerable<IAccessPoint> accessPoints)
        {
            // Checking first avoids walking the enumeration when nothing would be written.
            if (!log.IsDebugEnabled)
            {
                return;
            }

            if (accessPoints is null)
            {
                return;
            }

            foreach (var accessPoint in accessPoints)
            {
                log.Write(accessPoint);
            }
        }

        /// <summary>
        /// Writes the specified <see cref="IAccessPoint"/> to the specified <see cref="ILog"/>.
        /// </summary>
        public static void Write(this ILog log, IAccessPoint accessPoint)
        {
            if (!log.IsDebugEnabled)
            {
                return;
            }

            if (accessPoint is null)
            {
                return;
            }

            // A null Uptime, given for vendors that report none, is formatted as empty text.
            log.DebugFormat("Access Point - Identifier: {0} Name: {1} Location: {2} CPU: {3} Congestion: {4} Uptime: {5} Bytes (sent/received): {6}/{7} ",
                accessPoint.Identifier,
                accessPoint.Name,
                accessPoint.Location,
                accessPoint.Cpu,
                accessPoint.Congestion,
                accessPoint.Uptime,
                accessPoint.Traffic.Sent,
                accessPoint.Traffic.Received);

            if (accessPoint.Channels is null)
            {
                return;
            }

            foreach (var channel in accessPoint.Channels)
            {
                log.DebugFormat("  Channel - Number: {0} SSID: {1} Utilization: {2}",
                    channel.Number,
                    channel.Ssid,
                    channel.Utilization);

                // A channel with no client list is still logged; only its client lines are
                // skipped.
                if (channel.Clients is null)
                {
                    continue;
                }
                foreach (var client in channel.Clients)
                {
                    log.DebugFormat("    Client - Name: {0} MAC: {1} IP: {2} SNR: {3} Bytes (sent/received): {4}/{5}",
                        client.Name,
                        client.MacAddress,
                        client.IPAddress,
                        client.SignalNoiseRatio,
                        client.Traffic.Sent,
                        client.Traffic.Received);
                }
            }
        }
    }
}
