/*
 * Two client records count as duplicates only when AP MAC, BSSID, channel, ESSID, hostname, IP
 * address and MAC all match. Traffic, signal, noise and uptime figures are ignored.
 */
using System.Collections.Generic;
using Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0.Dto;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0.EqualityComparers
{
    public class DuplicateClientEqualityComparer : IEqualityComparer<ClientDto>
    {
        public static DuplicateClientEqualityComparer Instance { get { return new DuplicateClientEqualityComparer(); } }
        public bool Equals(ClientDto x, ClientDto y)
        {
            return Equals(x.ApMac, y.ApMac) &&
                   Equals(x.Bssid, y.Bssid) &&
                   x.Channel == y.Channel &&
                   x.Essid == y.Essid &&
                   x.Hostname == y.Hostname &&
                   Equals(x.IpAddress, y.IpAddress) &&
                   Equals(x.Mac, y.Mac);
        }

        public int GetHashCode(ClientDto obj)
        {
            // Hashing only the MAC agrees with Equals, because records that compare equal always
            // share a MAC.
            return obj.Mac.GetHashCode();
        }
    }
}
