namespace TorteTro
{
    using System;
    using System.Net;

    /// <summary>
    /// Represents the netflow packet header (v10).
    /// </summary>
    public sealed class HeaderV10 : Header
    {
        /// <summary>
        /// The NetFlow version.
        /// </summary>
        internal const int FlowVersion = 10;

        /// <summary>
        /// The version of NetFlow.
        /// </summary>
        private static readonly Version version = new Version(FlowVersion, 0);

        /// <summary>
        /// The size of the V10 header.
        /// </summary>
        internal const int SizeBytes = 16;

        /// <summary>
        /// Initializes a new instance of the <see cref="HeaderV10"/> class.
        /// </summary>
        /// <param name="source">The header source.</param>
        /// <param name="length">Number of entries in the packet.</param>
        /// <param name="timestamp">Time from when the export packet was sent.</param>
        /// <param name="sequence">Incremental sequence counter of all export packets sent by this exporter.</param>
        /// <param name="nextSequence">Incremental sequence counter of all export packets sent by this exporter.</param>
        /// <param name="observationDomainId">A 32-bit value of the Observation Domain Id, which is a 32
        /// bit value that identifies the Exporter Observation Domain.</param>
        internal HeaderV10(IPEndPoint source, ushort length, DateTime timestamp, uint sequence, uint nextSequence, uint observationDomainId)
            : base(source, version, length, timestamp, sequence, nextSequence, observationDomainId)
        {
        }

        /// <summary>
        /// Gets the header size in bytes.
        /// </summary>
        public override ushort Size => SizeBytes;
    }
}
