using System;
using System.Threading;

namespace TorteTro
{
    /// <summary>
    /// Receives export packets on a UDP port and queues them for the parser.
    /// </summary>
    public interface INetFlowClient : IDisposable
    {
        long BufferSize { get; }

        ushort Port { get; }

        void Open();

        void Close();

        RawPacket TakePacket(CancellationToken cancellationToken);
    }
}
