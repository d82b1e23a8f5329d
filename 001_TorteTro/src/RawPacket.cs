using System;
using System.Net;
using TorteTro;

namespace TorteTro
{
    public sealed class RawPacket
    {
        public RawPacket(byte[] datagram, IPEndPoint source)
        {
            this.Datagram = datagram ?? throw new ArgumentNullException("datagram");
            this.Source = source ?? throw new ArgumentNullException("source");
        }

        public Byte[] Datagram { get; }

        /// <summary>
        /// Gets the source of the packet, as specified by its IP address and port.
        /// </summary>
        public IPEndPoint Source { get; }

        /// <summary>
        /// Gets the version of the packet.
        /// </summary>
        public int Version => BigEndianConverter.ToUInt16(Datagram, 0) & ~0x8000;
    }
}
