/*
 * Specializes the shared traffic state for Aerohive. It tracks total client traffic keyed by each
 * access point's DeviceId and each client's ClientId, and passes the given cache expiry to the
 * base.
 */
using System;
using Ralnovex.Agent.Driver.Common;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Models;

namespace Ralnovex.Agent.Driver.WiFi.Aerohive
{
    internal sealed class AerohiveTrafficState : TrafficState<AerohiveAccessPoint, long, AerohiveClient, long>
    {
        public AerohiveTrafficState(TimeSpan cacheExpiry) : base(ClientTrafficType.Total, cacheExpiry, ClientKeySelector, DeviceKeySelector)
        {
        }

        private static long DeviceKeySelector(AerohiveAccessPoint accessPoint)
        {
            return accessPoint.DeviceId;
        }

        private static long ClientKeySelector(AerohiveClient client)
        {
            return client.ClientId;
        }
    }
}
