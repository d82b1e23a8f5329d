using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Ralnovex.Agent.Modules.NetFlow.NetFlow;
using TorteTro;

namespace Ralnovex.Agent.Modules.NetFlow.Aggregation
{
    /// <summary>
    /// One flow record reduced to client/server roles and a single direction; built only through
    /// Create.
    /// </summary>
    public sealed class DataRecordSummary
    {
        /// <summary>
        /// IP protocol numbers for TCP and UDP; only these keep their ports.
        /// </summary>
        public const byte ProtocolTcp = 0x06;
        public const byte ProtocolUdp = 0x11;

        /// <summary>
        /// Ports below 1024 are treated as well known; ports up to 49151 as typical server ports,
        /// above that as ephemeral.
        /// </summary>
        public const int WellKnownServerPorts = 1024;
        public const int TypicalServerPorts = 49151;

        private DataRecordSummary()
        {
        }

        /// <summary>
        /// Gets the number of bytes sent from the server to the client.
        /// </summary>
        /// <value>The bytes from server.</value>
        public long BytesFromServer { get; private set; }

        /// <summary>
        /// Gets the number of bytes sent from the client to the server.
        /// </summary>
        /// <value>The bytes to server.</value>
        public long BytesToServer { get; private set; }

        /// <summary>
        /// Gets the endpoint of the client in the exchange..
        /// </summary>
        /// <value>The client.</value>
        public IPEndPoint ClientEndpoint { get; private set; }

        /// <summary>
        /// Gets the interface the packets arrived on.
        /// </summary>
        /// <value>The interface that the packets arrived on.</value>
        public uint InterfaceIn { get; private set; }

        /// <summary>
        /// Gets the interface the packets were to depart on.
        /// </summary>
        /// <value>The interface that the packets were sent out on.</value>
        public uint InterfaceOut { get; private set; }

        /// <summary>
        /// Gets the protocol of the exchange.
        /// </summary>
        /// <value>The protocol.</value>
        public byte Protocol { get; set; }

        /// <summary>
        /// Gets an awkward and surprisingly important computation - whether the flow was to or from the server.
        /// This can be tricky to do in any automated way. The simple heuristic that we use is that the lower numbered UDP/TCP port 
        /// is the best candidate with typical server ports ranging from 0 to 49151. If that does not resolve it, then the lower of the source or destination port 
        /// numbers wins. If it still doesn't resolve it, from and to server are chosen.
        /// </summary>
        /// <value>The logical direction of the flow.</value>
        public NetFlow.FlowDirection LogicalDirection { get; private set; }

        /// <summary>
        /// Gets the endpoint of the server in the exchange.
        /// </summary>
        /// <value>The server.</value>
        public IPEndPoint ServerEndpoint { get; private set; }

        /// <summary>
        /// Gets the server location (where is the server).
        /// </summary>
        /// <param name="interfaceIndex">Index of the interface.</param>
        /// <returns>ServerLocation.</returns>
        public ServerLocation GetServerLocation(uint interfaceIndex)
        {
            // The server is outside when the flow leaves through the watched interface toward the
            // server, or arrives through it from the server. An interface matching neither side,
            // or an unknown direction, gives Undetermined.
            switch (LogicalDirection)
            {
                case NetFlow.FlowDirection.ToServer:
                    if (interfaceIndex == InterfaceOut)
                    {
                        return NetFlow.ServerLocation.Outside;
                    }
                    else if (interfaceIndex == InterfaceIn)
                    {
                        return NetFlow.ServerLocation.Inside;
                    }
                    break;

                case NetFlow.FlowDirection.FromServer:
                    if (interfaceIndex == InterfaceIn)
                    {
                        return NetFlow.ServerLocation.Outside;
                    }
                    else if (interfaceIndex == InterfaceOut)
                    {
                        return NetFlow.ServerLocation.Inside;
                    }
                    break;
            }

            return NetFlow.ServerLocation.Undetermined;
        }

        /// <summary>
        /// Creates the specified data record.
        /// </summary>
        /// <param name="record">The data record to summarize.</param>
        /// <returns>NetFlow.Aggregation.DataRecordSummary.</returns>
        public static DataRecordSummary Create(DataRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            if (!record.TryGetValue(FieldType.InputSnmp, out DataValue interfaceIn))
            {
                throw new NotSupportedException("Data record does not contain an 'InputSnmp' field.");
            }

            if (!record.TryGetValue(FieldType.OutputSnmp, out DataValue interfaceOut))
            {
                throw new NotSupportedException("Data record does not contain an 'OutputSnmp' field.");
            }

            if (!record.TryGetValue(FieldType.SourcePort, out DataValue sourcePort))
            {
                throw new NotSupportedException("Data record does not contain an 'SourcePort' field.");
            }

            if (!record.TryGetValue(FieldType.SourceAddressIPv4, out DataValue sourceAddress))
            {
                throw new NotSupportedException("Data record does not contain an 'SourceAddressIPv4' field.");
            }

            if (!record.TryGetValue(FieldType.DestinationPort, out DataValue destinationPort))
            {
                throw new NotSupportedException("Data record does not contain an 'DestinationPort' field.");
            }

            if (!record.TryGetValue(FieldType.DestinationAddressIPv4, out DataValue destinationAddress))
            {
                throw new NotSupportedException("Data record does not contain an 'DestinationAddressIPv4' field.");
            }

            if (!record.TryGetValue(FieldType.Protocol, out DataValue protocol))
            {
                throw new NotSupportedException("Data record does not contain an 'Protocol' field.");
            }

            // A record needs either OctetDeltaCount or both initiator and responder counts;
            // otherwise Create throws.
            var isOctetDeltaCount = record.TryGetValue(FieldType.OctetDeltaCount, out DataValue byteCount);

            if (!isOctetDeltaCount)
            {
                // some devices on some protocols seem to send 'InitiatorOctets' and 'ResponderOctets' instead.
                var isInitiatorResponder = record.TryGetValue(FieldType.InitiatorOctets, out var initiatorBytes) &
                          record.TryGetValue(FieldType.ResponderOctets, out var responderBytes);

                if (isInitiatorResponder)
                {
                    // The two halves are summed into one total, so both directions of such a
                    // record are credited to whichever side the ports pick.
                    var value = (ulong)initiatorBytes + (ulong)responderBytes;
                    byteCount = new DataValue(value, FieldType.OctetDeltaCount); // changing it to look like it came in as expected
                }
                else
                {
                    throw new NotSupportedException("Data record does not contain an 'OctetDeltaCount' field or both 'InitiatorOctets' and 'ResponderOctets' fields.");
                }
            }

            var protocolValue = (byte)protocol;
            var sourcePortValue = (ushort)sourcePort;
            var destinationPortValue = (ushort)destinationPort;
            var interfaceInValue = (uint)interfaceIn;
            var interfaceOutValue = (uint)interfaceOut;
            switch (protocolValue)
            {
                case ProtocolTcp:
                case ProtocolUdp:
                break;

                // Ports mean nothing for protocols like ICMP, so endpoints get port 0 for them.
                default:
                    //// clear ports for protocols that do not use them

                    sourcePortValue = 0;
                    destinationPortValue = 0;

                break;
            }

            // Direction uses the raw ports, not the cleared ones, so non-TCP/UDP records can still
            // be oriented by whatever port values they carry.
            var flowDirection = GetFlowDirection((ushort)sourcePort, (ushort)destinationPort);

            var clientEndpoint = flowDirection == NetFlow.FlowDirection.ToServer ?
                new IPEndPoint((IPAddress)sourceAddress, sourcePortValue) :
                new IPEndPoint((IPAddress)destinationAddress, destinationPortValue);

            var serverEndpoint = flowDirection == NetFlow.FlowDirection.ToServer ?
                new IPEndPoint((IPAddress)destinationAddress, destinationPortValue) :
                new IPEndPoint((IPAddress)sourceAddress, sourcePortValue);

            // Only one of the two byte totals is non-zero for any record, because a record is
            // counted entirely in its chosen direction.
            var bytesFromServer = (long)(flowDirection == NetFlow.FlowDirection.FromServer ? (ulong)byteCount : 0);
            var bytesToServer = (long)(flowDirection == NetFlow.FlowDirection.ToServer ? (ulong)byteCount : 0);
            var result = new DataRecordSummary
            {
                BytesToServer = bytesToServer,
                BytesFromServer = bytesFromServer,
                ClientEndpoint = clientEndpoint,
                InterfaceIn = interfaceInValue,
                InterfaceOut = interfaceOutValue,
                LogicalDirection = flowDirection,
                Protocol = protocolValue,
                ServerEndpoint = serverEndpoint
            };
            return result;
        }

        /// <summary>
        /// Manufactures the a DataRecord value from the expected fields.
        /// </summary>
        /// <param name="sourceAddress">The source address.</param>
        /// <param name="destinationAddress">The destination address.</param>
        /// <param name="interfaceIn">The inbound interface.</param>
        /// <param name="interfaceOut">The outbound interface.</param>
        /// <param name="sourcePort">The source port.</param>
        /// <param name="destinationPort">The destination port.</param>
        /// <param name="byteCount">The byte count.</param>
        /// <remarks>This method is used primarily for unit testing.</remarks>
        /// <returns>DataRecordSummary.</returns>
        [SuppressMessage("Globalization", "CA1305:Specify IFormatProvider", Justification = "It's just a ulong.")]
        public static DataRecordSummary Create(IPAddress sourceAddress, IPAddress destinationAddress, ushort interfaceIn = 0, ushort interfaceOut = 0, ushort sourcePort = 0,
            ushort destinationPort = 0, uint byteCount = 0)
        {
            // Always TCP with a zero TOS, so test records keep their ports.
            var dataValues = new List<DataValue>
            {
                new DataValue(sourceAddress, FieldType.SourceAddressIPv4),
                new DataValue(destinationAddress, FieldType.DestinationAddressIPv4),
                new DataValue(sourcePort, FieldType.SourcePort),
                new DataValue(destinationPort, FieldType.DestinationPort),
                new DataValue(interfaceIn, FieldType.InputSnmp),
                new DataValue(interfaceOut, FieldType.OutputSnmp),
                new DataValue(byteCount, FieldType.OctetDeltaCount),
                new DataValue(ProtocolTcp, FieldType.Protocol),
                new DataValue(byte.MinValue, FieldType.TosIP)
            };

            var dataRecord = new DataRecord(dataValues);

            return Create(dataRecord);
        }

        /// <summary>
        /// Example: source 443, destination 50000 gives FromServer; source 8080, destination 60000
        /// gives FromServer by the 49151 rule; source 50000, destination 50001 gives FromServer
        /// because the lower port is taken as the server.
        /// </summary>
        private static NetFlow.FlowDirection GetFlowDirection(ushort sourcePort, ushort destinationPort)
        {
            if (sourcePort < WellKnownServerPorts && destinationPort >= WellKnownServerPorts)
            {
                return NetFlow.FlowDirection.FromServer;
            }

            if (destinationPort < WellKnownServerPorts && sourcePort >= WellKnownServerPorts)
            {
                return NetFlow.FlowDirection.ToServer;
            }

            //// if we made it to here there are no well-known server ports (registered) in this packet
            //// filter on typical server ports, the range outside the ephemeral port range of 49152 to 65535
            //// NB: almost all servers will be within the well-known port range of 0 – 1023 designated by IANA
            if (sourcePort <= TypicalServerPorts && destinationPort > TypicalServerPorts)
            {
                return NetFlow.FlowDirection.FromServer;
            }

            if (destinationPort <= TypicalServerPorts && sourcePort > TypicalServerPorts)
            {
                return NetFlow.FlowDirection.ToServer;
            }

            //// if we made it to here, then either both or neither of the ports are ephemeral
            if (sourcePort > destinationPort)
            {
                return NetFlow.FlowDirection.ToServer;
            }

            return NetFlow.FlowDirection.FromServer;
        }
    }
}
