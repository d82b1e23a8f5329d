/*
 * Disposable TCP client that connects asynchronously to an address and port, then reads and writes
 * through GetStream; it also exposes the underlying socket.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Adapters.Net {
    public interface ITcpClient : IDisposable {
        ISocket Client { get; }
        bool Connected { get; }
        Task ConnectAsync(IPAddress address, int port);
        Stream GetStream();
        void Close();
    }
}
