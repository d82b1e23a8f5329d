using System;
using System.Net;

namespace TorteTro
{
    /// <summary>
    /// Flow record field types, numbered as IANA's IPFIX information elements (NetFlow v9 uses
    /// the same numbers). Several names stand for one number, as NetFlow v5, v9 and IPFIX name
    /// them; only the first name of a number carries its Field attribute. A field without the
    /// attribute reads as raw bytes.
    /// </summary>
    public enum FieldType : ushort
    {
        None = 0,

        [Field(Mapping = typeof(ulong))]
        OctetDeltaCount = 1,
        InBytes = 1,
        IN_BYTES = 1,

        [Field(Mapping = typeof(ulong))]
        PacketDeltaCount = 2,

        [Field(Mapping = typeof(byte))]
        ProtocolIdentifier = 4,
        Protocol = 4,

        [Field(Mapping = typeof(byte))]
        IPClassOfService = 5,
        IP_TOS = 5,
        TosIP = 5,

        TcpControlBits = 6,

        [Field(Mapping = typeof(ushort))]
        SourcePort = 7,
        SrcPort = 7,
        L4SourcePort = 7,

        [Field(Mapping = typeof(IPAddress))]
        SourceAddressIPv4 = 8,
        SrcAddr = 8,
        IpSourceAddress = 8,

        [Field(Mapping = typeof(byte))]
        SourceIPv4PrefixLength = 9,

        [Field(Mapping = typeof(uint))]
        IngressInterface = 10,
        InputInterface = 10,
        InputSnmp = 10,
        INPUT_SNMP = 10,

        [Field(Mapping = typeof(ushort))]
        DestinationPort = 11,
        DstPort = 11,
        L4DestinationPort = 11,

        [Field(Mapping = typeof(IPAddress))]
        DestinationAddressIPv4 = 12,
        DstAddr = 12,
        IpDestinationAddress = 12,

        [Field(Mapping = typeof(byte))]
        DestinationIPv4PrefixLength = 13,

        [Field(Mapping = typeof(uint))]
        EgressInterface = 14,
        OutputInterface = 14,
        OutputSnmp = 14,
        OUTPUT_SNMP = 14,

        [Field(Mapping = typeof(IPAddress))]
        IpNextHop = 15,

        [Field(Mapping = typeof(uint))]
        BgpSourceAutonomousSystem = 16,

        [Field(Mapping = typeof(uint))]
        BgpDestinationAutonomousSystem = 17,

        [Field(Mapping = typeof(TimeSpan), Units = Units.Milliseconds)]
        FlowEndSysUpTime = 21,

        [Field(Mapping = typeof(TimeSpan), Units = Units.Milliseconds)]
        FlowStartSysUpTime = 22,

        [Field(Mapping = typeof(ApplicationIdentifier))]
        APPLICATION_ID = 95,

        PaddingOctets = 210,

        [Field(Mapping = typeof(ulong))]
        InitiatorOctets = 231,

        [Field(Mapping = typeof(ulong))]
        ResponderOctets = 232,
    }
}
