namespace TorteTro
{
    using System;
    using System.Net;

    /// <summary>
    /// Represents the netflow datagram header (v5).
    /// </summary>
    public sealed class HeaderV5 : Header
    {
        /// <summary>
        /// The NetFlow version.
        /// </summary>
        internal const int FlowVersion = 5;

        /// <summary>
        /// The version of NetFlow.
        /// </summary>
        private static readonly Version version = new Version(FlowVersion, 0);

        /// <summary>
        /// The size of the V5 header.
        /// </summary>
        internal const int SizeBytes = 24;

        /// <summary>
        /// Initializes a new instance of the <see cref="HeaderV5"/> class.
        /// </summary>
        /// <param name="source">The header source.</param>
        /// <param name="length">Number of entries in the packet.</param>
        /// <param name="timestamp">Time from when the export packet was sent.</param>
        /// <param name="sequence">Incremental sequence counter of all export packets sent by this exporter.</param>
        /// <param name="nextSequence">Incremental sequence counter of all export packets sent by this exporter.</param>
        /// <param name="engineType">Engine type (flow or packet) in which the router is working.</param>
        /// <param name="engineId">Slot number of the flow-switching engine.</param>
        /// <param name="samplingInterval">First two bits hold the sampling mode and
        /// the remaining 14 bits hold the value of the packet sampling interval.</param>
        public HeaderV5(IPEndPoint source, ushort length, DateTime timestamp, uint sequence, uint nextSequence, byte engineType, byte engineId, ushort samplingInterval)
            : base(source, version, length, timestamp, sequence, nextSequence, 0)
        {
            // Version 5 has no observation domain, so the engine fields are kept here and the base
            // receives an Id of 0.
            this.EngineId = engineId;
            this.EngineType = engineType;
            this.SamplingInterval = samplingInterval;
        }

        /// <summary>
        /// Gets the slot number of the flow-switching engine.
        /// </summary>
        public byte EngineId { get; private set; }

        /// <summary>
        /// Gets the engine type.
        /// </summary>
        public byte EngineType { get; private set; }

        /// <summary>
        /// Gets the sampling interval where the first two
        /// bits hold the sampling mode, and the remaining
        /// 14 bits hold the value of the packet sampling
        /// interval.
        /// </summary>
        public ushort SamplingInterval { get; set; }

        /// <summary>
        /// Gets the header size in bytes.
        /// </summary>
        public override ushort Size => SizeBytes;
    }
}
