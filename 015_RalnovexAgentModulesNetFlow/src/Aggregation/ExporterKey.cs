using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace Ralnovex.Agent.Modules.NetFlow.Aggregation
{
    /// <summary>
    /// Identifies one interface on one exporting device; used as a value key, so equality and hash
    /// must stay consistent.
    /// </summary>
    public struct ExporterKey : IEquatable<ExporterKey>
    {
        public ExporterKey(IPAddress exporterAddress, uint interfaceIndex)
        {
            ExporterAddress = exporterAddress ?? throw new ArgumentNullException(nameof(exporterAddress));
            InterfaceIndex = interfaceIndex;
        }

        public IPAddress ExporterAddress { get; }

        /// <summary>
        /// Gets the index of the interface.
        /// </summary>
        /// <value>The index of the interface.</value>
        /// <remarks>
        /// This is the index from SNMP. Typically, we
        /// do not care about the inbound or outbound
        /// direction of the interface.
        /// </remarks>
        public uint InterfaceIndex { get; }

        public bool Equals(ExporterKey other)
        {
            return Equals(ExporterAddress, other.ExporterAddress) && InterfaceIndex == other.InterfaceIndex;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            return obj is ExporterKey key && Equals(key);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplier 397 spreads the interface index before mixing in the address hash;
                // unchecked lets the product wrap instead of throwing.
                return ((int)InterfaceIndex * 397) ^ (ExporterAddress != null ? ExporterAddress.GetHashCode() : 0);
            }
        }

        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "Simple struct that won't change meaning.")]
        public override string ToString()
        {
            return $"ExporterAddress: {ExporterAddress}, InterfaceIndex: {InterfaceIndex}";
        }
    }
}
