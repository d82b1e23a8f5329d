/*
 * Formats a MAC address as uppercase two-digit hex bytes joined by the given separator: bytes 00
 * 1A 2B with ':' give "00:1A:2B".
 */
using System.Linq;
using System.Net.NetworkInformation;

namespace Ralnovex.Driver
{
    public static class PhysicalAddressExtensions
    {
        public static string ToString(this PhysicalAddress address, char separator)
        {
            //extension method for creating strings with custom seperators
            var hexString = address.GetAddressBytes().Select(b => b.ToString("X2"));

            return string.Join(separator.ToString(), hexString);
        }
    }
}
