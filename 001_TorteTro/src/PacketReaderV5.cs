/*
 * Decodes NetFlow version 5 datagrams, which carry a fixed header followed by fixed 48-byte flow
 * records and no templates. ReadHeader parses the header from offset 0, and its record count
 * becomes Header.Length. The base ReadFlowSet then calls ReadFlowSetHeader, which reads no bytes
 * and builds a single Data flow set sized from that count. ReadDataFlowSet then decodes records
 * with the static field layout until the datagram ends.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace TorteTro
{
    internal sealed class PacketReaderV5 : PacketReader
    {
        /// <summary>
        /// Must equal the sum of the twenty field lengths in fields, which is 48.
        /// </summary>
        private const int RecordSize = 48;

        /// <summary>
        /// Record layout in wire order, shared by every instance; the two PaddingOctets entries are
        /// read and returned as values like any other field.
        /// </summary>
        private static readonly IReadOnlyCollection<Field> fields = new Field[]
        {
            new Field(FieldType.SrcAddr, 4),
            new Field(FieldType.DstAddr, 4),
            new Field(FieldType.IpNextHop, 4),
            new Field(FieldType.InputInterface, 2),
            new Field(FieldType.OutputInterface, 2),
            new Field(FieldType.PacketDeltaCount, 4),
            new Field(FieldType.OctetDeltaCount, 4),
            new Field(FieldType.FlowStartSysUpTime, 4),
            new Field(FieldType.FlowEndSysUpTime, 4),
            new Field(FieldType.SrcPort, 2),
            new Field(FieldType.DstPort, 2),
            new Field(FieldType.PaddingOctets, 1),
            new Field(FieldType.TcpControlBits, 1),
            new Field(FieldType.ProtocolIdentifier, 1),
            new Field(FieldType.IPClassOfService, 1),
            new Field(FieldType.BgpSourceAutonomousSystem, 2),
            new Field(FieldType.BgpDestinationAutonomousSystem, 2),
            new Field(FieldType.SourceIPv4PrefixLength, 1),
            new Field(FieldType.DestinationIPv4PrefixLength, 1),
            new Field(FieldType.PaddingOctets, 2)
        };
		internal PacketReaderV5(RawPacket packet)
            : base(packet)
        { }

        protected override IList<DataRecord> ReadDataFlowSet(Header packetHeader, FlowSetHeader flowSetHeader, TemplateDictionary templates)
        {
            if (packetHeader == null) throw new ArgumentNullException("packetHeader");
            if (flowSetHeader == null) throw new ArgumentNullException("flowSetHeader");
            if (templates == null) throw new ArgumentNullException("templates");

            var records = new List<DataRecord>();

            // Records are read until the datagram ends, not up to flowSetHeader.Length; a trailing
            // fragment shorter than 48 bytes makes ReadBytes throw EndOfStreamException. The
            // templates argument is only null-checked.
            while (!this.IsEndOfStream)
            {
                var values = new List<DataValue>();
                records.Add(new DataRecord(values));

                foreach (var field in fields)
                {
                    var value = this.ReadDataValue(field);
                    values.Add(value);
                }
            }

            return records;
        }

        public override DataValue ReadDataValue(Field field)
        {
            if (field == null) throw new ArgumentNullException("field");

            var bytes = this.ReadBytes(field.Length);

            return new DataValue(bytes, field.FieldType);
        }

        public override Header ReadHeader()
        {
            Position = 0;

            var version = ReadUInt16();
            if (version != 5)
                throw new ProtocolViolationException("The header version is not correct for this packet type: " + version);

            // This length is the header's record count; the 32-bit value after it is read and
            // discarded.
            var length = ReadUInt16(); ReadUInt32();
            var epoch = ReadUInt32();
            ReadUInt32();

            var seq = ReadUInt32();
            var engineType = ReadByte();
            var engineId = ReadByte();
            var samplingInterval = ReadUInt16();

            // The next sequence is seq plus the record count, e.g. seq 1000 with 30 records gives
            // 1030.
            return new HeaderV5(this.Source, length, Epoch.Unix.AddSeconds(epoch), seq, seq + length, engineType, engineId, samplingInterval);
        }

        protected override IList<OptionsTemplate> ReadOptionsTemplateFlowSet(Header packetHeader, FlowSetHeader flowSetHeader)
        {
            // The base ReadFlowSet only calls this for OptionsTemplate flow sets, which this
            // reader never produces.
            throw new NotSupportedException();
        }

        protected override IList<Template> ReadDataTemplateFlowSet(Header packetHeader, FlowSetHeader flowSetHeader)
        {
            throw new NotSupportedException();
        }

        protected override FlowSetHeader ReadFlowSetHeader(Header packetHeader)
        {
            if (packetHeader == null)
                throw new ArgumentNullException("packetHeader");

            // For example, a count of 30 gives a length of 1440. A count of 0 gives Length 0, so
            // the base ReadFlowSet returns an empty DataFlowSet without reading.
            var count = packetHeader.Length;
            var length = RecordSize * count;

            return new FlowSetHeader(0, (ushort)length, FlowSetType.Data);
        }

        protected override FlowSetType GetFlowSetType(ushort id)
        {
            return FlowSetType.Data;
        }
    }
}
