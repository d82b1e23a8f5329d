using System;

namespace Ralnovex.Driver.Network
{
    /// <summary>
    /// A link's upstream and downstream speed in bits per second; null where it is not known.
    /// </summary>
    public sealed class Speed : IEquatable<Speed>
    {
        private const long bitsPerKilobit = 1000;

        public long? Up { get; set; }

        public long? Down { get; set; }

        public long? UpKbps => Up / bitsPerKilobit;

        public long? DownKbps => Down / bitsPerKilobit;

        /// <summary>
        /// A speed that is not known or negative counts as 0.
        /// </summary>
        public static long Clamp(long? bitsPerSecond) => Math.Max(bitsPerSecond ?? 0, 0);

        public static long FromKbps(long kilobitsPerSecond) => kilobitsPerSecond * bitsPerKilobit;

        public static long FromMbps(long megabitsPerSecond) => megabitsPerSecond * bitsPerKilobit * bitsPerKilobit;

        public static long FromGbps(long gigabitsPerSecond) => gigabitsPerSecond * bitsPerKilobit * bitsPerKilobit * bitsPerKilobit;

        public bool Equals(Speed other) => other != null && Up == other.Up && Down == other.Down;

        public override bool Equals(object obj) => Equals(obj as Speed);

        public override int GetHashCode() => (Up ?? 0).GetHashCode() ^ (Down ?? 0).GetHashCode();

        public override string ToString() => $"Up: {Up?.ToString() ?? "?"} bps, Down: {Down?.ToString() ?? "?"} bps";
    }
}
