namespace TorteTro
{
    /// <summary>
    /// Enumerates the Cisco Classification Engine Identifiers.
    /// </summary>
    public enum ClassificationEngineId
    {
        /// Invalid Engine ID
        Invalid = 0,
        /// Internet Assigned Numbers Authority Layer 3 packet headers
        IanaL3 = 1,
        /// Cisco Packet Application Network Architecture Layer 3 Packet Headers
        PanaL3 = 2,
        /// Internet Assigned Numbers Authority Layer 4 packet headers
        IanaL4 = 3,
        /// Cisco Packet Application Network Architecture Layer 4 Packet Headers
        PanaL4 = 4,
        /// Reserved
        Reserved1 = 5,
        /// user defined
        UserDefined = 6,
        /// Reserved
        Reserved2 = 7,
        /// Reserved
        Reserved3 = 8,
        /// Reserved
        Reserved4 = 9,
        /// Reserved
        Reserved5 = 10,
        /// Reserved
        Reserved6 = 11,
        /// Cisco Packet Application Network Architecture Layer 2 Packet Headers
        PanaL2 = 12,
        /// Cisco Packet Application Network Architecture Layer 7 Packet Headers
        PanaL7 = 13,
        /// Reserved
        Reserved7 = 14,
        /// Reserved
        Reserved8 = 15,
        /// Reserved
        Reserved9 = 16,
        /// Reserved
        Reserved10 = 17,
        /// EtherType
        EtherType = 18,
        /// LLC and SubNetwork Access Point (SNAP) Header
        Llc = 19,
        /// Cisco Packet Application Network Architecture Layer 7 Packet Headers Plus
        PanaL7Pen = 20,
    }
}
