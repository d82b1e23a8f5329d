/*
 * Sets up the shared TrafficState cache for Meraki access points and clients, with delta traffic
 * counts, a caller-chosen expiry and CacheKey identities.
 */
using System;
using Ralnovex.Agent.Driver.Common;
using Ralnovex.Agent.Driver.WiFi.Meraki.Models;

namespace Ralnovex.Agent.Driver.WiFi.Meraki.v1
{
    internal class MerakiTrafficState : TrafficState
    <
        MerakiAccessPoint, 
        CacheKey,
        MerakiClient, 
        CacheKey>
    {
        public MerakiTrafficState(TimeSpan cacheExpiry) : base(
            ClientTrafficType.Delta,
            cacheExpiry,
            ClientKeySelector,
            DeviceKeySelector)
        {
        }

        /// <summary>
        /// A client is keyed by the serial of the device it is on plus its own id, so one client
        /// seen on two devices yields two keys.
        /// </summary>
        private static CacheKey ClientKeySelector(MerakiClient client)
        {
            return new CacheKey(client.DeviceSerial, client.Id);
        }

        /// <summary>
        /// An access point is keyed by its network id and serial.
        /// </summary>
        private static CacheKey DeviceKeySelector(MerakiAccessPoint accessPoint)
        {
            return new CacheKey(accessPoint.NetworkId, accessPoint.Serial);
        }
    }
}
