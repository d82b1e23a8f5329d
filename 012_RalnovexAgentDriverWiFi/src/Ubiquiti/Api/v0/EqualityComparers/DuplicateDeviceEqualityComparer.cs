/*
 * Two device records count as the same when their MAC addresses are equal, and the hash comes from
 * the MAC too. Device lists are therefore grouped and de-duplicated by MAC alone.
 */
using System.Collections.Generic;
using Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0.Dto;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0.EqualityComparers
{
    public class DuplicateDeviceEqualityComparer : IEqualityComparer<DeviceDto>
    {
        public static DuplicateDeviceEqualityComparer Instance { get { return new DuplicateDeviceEqualityComparer(); } }
        public bool Equals(DeviceDto x, DeviceDto y)
        {
            return x.Mac.Equals(y.Mac);
        }

        public int GetHashCode(DeviceDto obj)
        {
            return obj.Mac.GetHashCode();
        }
    }
}
