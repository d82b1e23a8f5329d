namespace TorteTro
{
    using System;
    using System.Net;

    /// <summary>
    /// Represents the netflow datagram header (v9).
    /// </summary>
    public sealed class HeaderV9 : Header
    {
        /// <summary>
        /// The NetFlow version.
        /// </summary>
        internal const int FlowVersion = 9;

        /// <summary>
        /// The version of NetFlow.
        /// </summary>
        private static readonly Version version = new Version(FlowVersion, 0);

        /// <summary>
        /// The size of the V9 header.
        /// </summary>
        internal const int SizeBytes = 20;

        /// <summary>
        /// Initializes a new instance of the <see cref="HeaderV9"/> class.
        /// </summary>
        /// <param name="source">The header source.</param>
        /// <param name="length">Number of entries in the packet.</param>
        /// <param name="timestamp">Time from when the export packet was sent.</param>
        /// <param name="sequence">Incremental sequence counter of all export packets sent by this exporter.</param>
        /// <param name="nextSequence">Incremental sequence counter of all export packets sent by this exporter.</param>
        /// <param name="observationDomainId">A 32-bit value of the Observation Domain Id, which is a 32
        /// bit value that identifies the Exporter Observation Domain.</param>
        /// <param name="systemUptime">The time since the system was booted.</param>
        internal HeaderV9(IPEndPoint source, ushort length, DateTime timestamp, uint sequence, uint nextSequence, uint observationDomainId, TimeSpan systemUptime)
            : base(source, version, length, timestamp, sequence, nextSequence, observationDomainId)
        {
            // A negative uptime is rejected, but zero is allowed.
            if (systemUptime < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException(nameof(systemUptime), "systemUptime must be a positive TimeSpan.");
            }

            this.SystemUptime = systemUptime;
        }

        /// <summary>
        /// Gets the system uptime.
        /// </summary>
        public TimeSpan SystemUptime { get; private set; }

        /// <summary>
        /// Gets the header size in bytes.
        /// </summary>
        public override ushort Size => SizeBytes;
    }
}
