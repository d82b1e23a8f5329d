namespace Ralnovex.Driver.CiscoCatalyst.SdWan
{
    /// <summary>
    /// Used as the key for caching reponses from vManage.
    /// </summary>
    internal sealed class CacheKey
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CacheKey"/> class.
        /// </summary>
        public CacheKey(IDevice device, Samples.Watch watch)
        {
            // The one-argument form is a system watch, so it has no tunnel; TunnelName is an empty
            // string rather than null.
            DeviceName = device.Name;
            WatchApiId = watch.ApiId;
            TunnelName = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CacheKey"/> class.
        /// </summary>
        public CacheKey(IDevice device, Samples.Watch watch, string tunnelName)
        {
            DeviceName = device.Name;
            WatchApiId = watch.ApiId;
            TunnelName = tunnelName;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the name of the device associated with the watch.
        /// </summary>
        public string DeviceName { get; }

        /// <summary>
        /// Gets the machine identifier of the watch.
        /// </summary>
        public string WatchApiId { get; }

        /// <summary>
        /// Gets the name of the tunnel or empty if it's a system watch.
        /// </summary>
        public string TunnelName { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        public bool Equals(CacheKey other)
        {
            // Null-safe because string == compares values; a null other throws here, but
            // Equals(object) filters that out.
            return DeviceName == other.DeviceName
                   && WatchApiId == other.WatchApiId
                   && TunnelName == other.TunnelName;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is CacheKey other && Equals(other);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        public override int GetHashCode()
        {
            // Overflow from the multiply by 397 is expected and must wrap rather than throw.
            unchecked
            {
                int hashCode = (DeviceName != null ? DeviceName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (WatchApiId != null ? WatchApiId.GetHashCode() : 0);
                // An empty tunnel name adds 0, so system watches hash on device and watch only. A
                // null TunnelName also adds 0.
                hashCode = hashCode ^ (!string.IsNullOrEmpty(TunnelName) ? TunnelName.GetHashCode() : 0);
                return hashCode;
            }
        }

        #endregion
    }
}
