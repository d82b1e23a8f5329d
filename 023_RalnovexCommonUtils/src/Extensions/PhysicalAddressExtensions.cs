using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Ralnovex.Common.Utils.Extensions
{
    public static class PhysicalAddressExtensions
    {
        /// <summary>
        /// Format "s" (separated): each byte as two uppercase hex digits, joined by colons, so a
        /// six-byte address gives "00:1A:2B:3C:4D:5E".
        /// </summary>
        public static string ToString(this PhysicalAddress address, string format)
        {
            if (format != "s")
            {
                throw new FormatException($"Unknown physical address format '{format}'.");
            }

            return string.Join(":", address.GetAddressBytes().Select(b => b.ToString("X2")));
        }
    }
}
