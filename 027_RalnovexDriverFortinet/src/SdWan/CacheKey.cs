/*
 * Identifies a cached value by device name, watch API id and an optional tunnel name, with value
 * equality so it can serve as a dictionary key.
 */
using Ralnovex.Driver.Samples;

namespace Ralnovex.Driver.Fortinet.SdWan
{
  internal sealed class CacheKey
  {
    #region Public Properties

    public string DeviceName { get; }
    public string WatchApiId { get; }
    public string TunnelName { get; }

    #endregion Public Properties

    #region Public Constructors

    public CacheKey(IDevice device, Watch watch)
    {
      // The two-argument form uses an empty tunnel name, so it equals a three-argument key built
      // with string.Empty but not one built with null.
      DeviceName = device.Name;
      WatchApiId = watch.ApiId;
      TunnelName = string.Empty;
    }

    public CacheKey(IDevice device, Watch watch, string tunnelName)
    {
      DeviceName = device.Name;
      WatchApiId = watch.ApiId;
      TunnelName = tunnelName;
    }

    #endregion Public Constructors

    #region Public Methods

    public bool Equals(CacheKey other)
    {
      return DeviceName == other.DeviceName
        && WatchApiId == other.WatchApiId
        && TunnelName == other.TunnelName;
    }

    #endregion Public Methods

    #region Overrides

    public override bool Equals(object obj)
    {
      var key = obj as CacheKey;
      return key is null ? false : Equals(key);
    }

    public override int GetHashCode()
    {
      // Null and empty tunnel names both hash to 0. Multiplying the device hash by 397 keeps
      // swapped device and watch values from cancelling in the XOR.
      return ((DeviceName != null ? DeviceName.GetHashCode() : 0) * 397)
        ^ (WatchApiId != null ? WatchApiId.GetHashCode() : 0)
        ^ (!string.IsNullOrEmpty(TunnelName) ? TunnelName.GetHashCode() : 0);
    }

    #endregion
  }
}
