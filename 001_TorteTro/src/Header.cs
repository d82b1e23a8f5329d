namespace TorteTro
{
    using System;
    using System.Globalization;
    using System.Net;

    /// <summary>
    /// Represents the packet header that is common to all NetFlow packets.
    /// </summary>
    public abstract class Header
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Header"/> class.
        /// </summary>
        /// <param name="source">Source for the flows.</param>
        /// <param name="version">Version of Netflow.</param>
        /// <param name="length">Number of entries in the packet.</param>
        /// <param name="timestamp">Current time since router boot.</param>
        /// <param name="sequence">Packet sequence number.</param>
        /// <param name="nextSequence">Packet sequence number of next packet expected from source.</param>
        /// <param name="observationDomainId">The observation domain Id.</param>
        protected Header(IPEndPoint source, Version version, ushort length, DateTime timestamp, uint sequence, uint nextSequence, uint observationDomainId)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            // Timestamps are measured from the Unix epoch, so any value before 1970 is refused.
            if (timestamp < Epoch.Unix)
            {
                throw new ArgumentOutOfRangeException(nameof(timestamp), "Timestamp must be on or after 1/1/1970 00:00:00Z");
            }

            // Version 5 passes 0 as the observation domain Id, so v5 sources are told apart by
            // endpoint alone.
            this.Source = new FlowSource(source, observationDomainId);
            this.Version = version;
            this.Length = length;
            this.Timestamp = timestamp;
            this.Sequence = sequence;
            this.NextSequence = nextSequence;
        }

        /// <summary>
        /// Gets the number of entries in the packet.
        /// </summary>
        public ushort Length { get; }

        /// <summary>
        /// Gets the sequence number of the next packet expected from the router.
        /// </summary>
        public uint NextSequence { get; internal set; }

        /// <summary>
        /// Gets the time that the packet was received.
        /// </summary>
        public DateTime Timestamp { get; }

        /// <summary>
        /// Gets the sequence number of the packet.
        /// </summary>
        public uint Sequence { get; }

        /// <summary>
        /// Gets the source for the packet.
        /// </summary>
        public FlowSource Source { get; }

        /// <summary>
        /// Gets the version of the netflow format.
        /// </summary>
        public Version Version { get; }

        /// <summary>
        /// Gets the size of the header in bytes.
        /// </summary>
        public abstract ushort Size { get; }

        /// <summary>
        /// Returns a <see cref="string"/> that represents the current <see cref="Header"/>.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents the current <see cref="Header"/>.</returns>
        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "Version: {0} Source: {1}  Length: {2} Timestamp: {3} Sequence: {4} Observational Domain ID {5}",
                this.Version,
                this.Source.EndPoint,
                this.Length,
                this.Timestamp,
                this.Sequence,
                this.Source.Id);
        }
    }
}
