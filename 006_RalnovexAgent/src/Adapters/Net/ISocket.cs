/*
 * Narrow socket surface exposing only low-level I/O control calls with input and output byte
 * buffers, and integer socket options.
 */
using System.Net.Sockets;

namespace Ralnovex.Agent.Adapters.Net {
    public interface ISocket {
        int IOControl(
            IOControlCode ioControlCode,
            byte[] optionInValue,
            byte[] optionOutValue);

        void SetSocketOption(
            SocketOptionLevel optionLevel,
            SocketOptionName optionName,
            int optionValue);
    }
}
