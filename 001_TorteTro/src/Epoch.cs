namespace TorteTro
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Provides support for NTP and Unix.
    /// </summary>
    internal static class Epoch
    {
        /// <summary>
        /// The Unix epoch (1/1/1970 00:00:00, UTC).
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly DateTime unix = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// The NTP epoch (1/1/1900 00:00:00, UTC).
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly DateTime ntp = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Gets the base date time for NTP.
        /// </summary>
        public static DateTime Ntp => ntp;

        /// <summary>
        /// Gets the base date time for Unix.
        /// </summary>
        public static DateTime Unix => unix;
    }
}
