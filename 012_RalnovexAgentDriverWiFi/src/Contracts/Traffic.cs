using System.Diagnostics;

namespace Ralnovex.Agent.Driver.WiFi.Contracts
{
    /// <summary>
    /// Represents received and sent traffic in bytes.
    /// </summary>
    [DebuggerDisplay("Received: {Received} Sent: {Sent}")]
    public struct Traffic
    {
        private const int BytesPerKB = 1000;
        private const int BytesPerKiB = 1024;

        /// <summary>
        /// Initializes a new instance of the <see cref="Traffic"/> structure.
        /// </summary>
        /// <param name="received">The amount of received bytes.</param>
        /// <param name="sent">The amount of sent bytes.</param>
        public Traffic(long received, long sent)
        {
            this.Received = received;
            this.Sent = sent;
        }

        /// <summary>
        /// Creates a <see cref="Traffic"/> instance from kilobytes, usually referred as KB.
        /// </summary>
        /// <param name="receivedKB">The amount of received kilobytes.</param>
        /// <param name="sentKB">The amount of sent kilobytes.</param>
        /// <returns>A <see cref="Traffic"/> structure.</returns>
        public static Traffic FromKB(double receivedKB, double sentKB) { return new Traffic((long)(receivedKB * BytesPerKB), (long)(sentKB * BytesPerKB)); }

        /// <summary>
        /// Creates a <see cref="Traffic"/> instance from kibibytes, usually referred as KiB.
        /// </summary>
        /// <param name="receivedKiB">The amount of received kibibytes.</param>
        /// <param name="sentKiB">The amount of sent kibibytes.</param>
        /// <returns>A <see cref="Traffic"/> structure.</returns>
        public static Traffic FromKiB(double receivedKiB, double sentKiB) { return new Traffic((long)(receivedKiB * BytesPerKiB), (long)(sentKiB * BytesPerKiB)); }

        /// <summary>
        /// Gets a <see cref="Traffic"/> structure which represents there is no traffic.
        /// </summary>
        public static Traffic None { get; }

        /// <summary>
        /// Gets the received traffic in bytes.
        /// </summary>
        public long Received { get; }

        /// <summary>
        /// Gets the sent traffic in bytes.
        /// </summary>
        public long Sent { get; }

        /// <summary>
        /// Gets the total traffic in bytes.
        /// </summary>
        public long Total => this.Received + this.Sent;
        /// <summary>
        /// Equality compares both fields through the == operator.
        /// </summary>
        public bool Equals(Traffic other) { return this == other; }
        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            // The type check must come before the unboxing cast, or an object of another type
            // would throw InvalidCastException.
            return obj is Traffic && this.Equals((Traffic)obj);
        }
        public override int GetHashCode()
        {
            // Multiplying by 397 before the XOR makes a value and its Reverse() usually hash
            // differently. The unchecked block lets the product wrap instead of throwing.
            unchecked { return (this.Received.GetHashCode() * 397) ^ this.Sent.GetHashCode(); }
        }

        /// <summary>
        /// Reverses sent and received values in a <see cref="Traffic"/> structure.
        /// </summary>
        /// <returns>A <see cref="Traffic"/> structure with reversed values.</returns>
        public Traffic Reverse() { return new Traffic(this.Sent, this.Received); }

        /// <summary>
        /// Subtracts a <see cref="Traffic"/> structure from another.
        /// </summary>
        /// <param name="left">The structure to subtract from.</param>
        /// <param name="right">The structure to subtract.</param>
        /// <returns>The result <see cref="Traffic"/> structure.</returns>
        public static Traffic operator -(Traffic left, Traffic right)
        {
            // Neither field is clamped, so a right side larger than the left gives negative
            // values. For example, (10, 5) - (12, 3) = (-2, 2).
            long received = left.Received - right.Received;
            long sent = left.Sent - right.Sent;
            return new Traffic(received, sent);
        }

        /// <summary>
        /// Returns the sum of two <see cref="Traffic"/> structures.
        /// </summary>
        /// <param name="left">The first structure to add.</param>
        /// <param name="right">The second structure to add.</param>
        /// <returns>The result <see cref="Traffic"/> structure.</returns>
        public static Traffic operator +(Traffic left, Traffic right)
        {
            // Each field is added separately: (10, 5) + (2, 3) = (12, 8).
            long received = left.Received + right.Received;
            long sent = left.Sent + right.Sent;
            return new Traffic(received, sent);
        }

        /// <summary>
        /// Determines whether two specified <see cref="Traffic"/> structures are equal.
        /// </summary>
        /// <param name="left">The first structure to compare.</param>
        /// <param name="right">The second structure to compare.</param>
        public static bool operator ==(Traffic left, Traffic right)
        {
            // Both fields must match. A Traffic and its Reverse() are equal only when Sent equals
            // Received.
            return left.Sent == right.Sent && left.Received == right.Received;
        }

        /// <summary>
        /// Determines whether two specified <see cref="Traffic"/> structures are not equal.
        /// </summary>
        /// <param name="left">The first structure to compare.</param>
        /// <param name="right">The second structure to compare.</param>
        public static bool operator !=(Traffic left, Traffic right) { return !(left == right); }
    }
}
