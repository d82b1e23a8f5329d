/*
 * Creates ITcpClient adapters around new, unconnected TcpClient objects. The nested adapters
 * forward each call unchanged. A client's Client property wraps its underlying Socket in a new
 * SocketAdapter on each read, and socket options and IO control codes are set through it.
 */
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Adapters.Net {
    /// <summary>
    /// Creates TcpClient adapters.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class TcpClientFactory : ITcpClientFactory {
        public ITcpClient Create() {
            return new TcpClientAdapter(new TcpClient());
        }

        private sealed class TcpClientAdapter : ITcpClient {
            private readonly TcpClient client;

            public TcpClientAdapter(TcpClient client) {
                this.client = client;
            }

            public ISocket Client => new SocketAdapter(this.client.Client);

            public bool Connected => this.client.Connected;

            public Task ConnectAsync(IPAddress address, int port) => this.client.ConnectAsync(address, port);

            /// <summary>
            /// GetStream throws if the client is not connected, as TcpClient.GetStream does, so
            /// ConnectAsync must have completed first.
            /// </summary>
            public Stream GetStream() => this.client.GetStream();

            public void Close() => this.client.Close();

            /// <summary>
            /// The cast calls TcpClient's IDisposable implementation, which disposes the client
            /// together with its socket.
            /// </summary>
            public void Dispose() => ((System.IDisposable)this.client).Dispose();
        }

        private sealed class SocketAdapter : ISocket {
            private readonly Socket socket;

            public SocketAdapter(Socket socket) {
                this.socket = socket;
            }

            public int IOControl(IOControlCode ioControlCode, byte[] optionInValue, byte[] optionOutValue) =>
                this.socket.IOControl(ioControlCode, optionInValue, optionOutValue);

            public void SetSocketOption(SocketOptionLevel optionLevel, SocketOptionName optionName, int optionValue) =>
                this.socket.SetSocketOption(optionLevel, optionName, optionValue);
        }
    }
}
