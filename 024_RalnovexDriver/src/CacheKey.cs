/*
 * Immutable key made of a device name, a watch ApiId and an optional tunnel name. It has value
 * equality over all three, so it can index a hash-based cache; the strings are read once, at
 * construction.
 */
using Ralnovex.Driver.Samples;
namespace Ralnovex.Driver
{
    public sealed class CacheKey
    {
        public string DeviceName { get; }
        public string TunnelName { get; }

        public string WatchApiId { get; }

        public CacheKey(IDevice device, Watch watch)
        {
            DeviceName = device.Name;
            WatchApiId = watch.ApiId;
            // The two-argument form uses an empty tunnel name. Such a key equals one built with
            // string.Empty, but not one built with a null tunnel name.
            TunnelName = string.Empty;
        }

        public CacheKey(IDevice device, Watch watch, string tunnelName)
        {
            DeviceName = device.Name;
            WatchApiId = watch.ApiId;
            TunnelName = tunnelName;
        }

        public bool Equals(CacheKey other)
        {
            return DeviceName == other.DeviceName && WatchApiId == other.WatchApiId && TunnelName == other.TunnelName;
        }

        public override bool Equals(object obj)
        {
            return obj is CacheKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = DeviceName != null ? DeviceName.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (WatchApiId != null ? WatchApiId.GetHashCode() : 0);
                // The tunnel term is XORed in without the 397 multiplier, and a null or empty name
                // adds 0. So a key with no tunnel hashes to (DeviceName hash × 397) XOR WatchApiId
                // hash.
                hashCode = hashCode ^ (!string.IsNullOrEmpty(TunnelName) ? TunnelName.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
