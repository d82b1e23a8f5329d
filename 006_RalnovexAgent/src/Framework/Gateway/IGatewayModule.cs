/*
 * WCF contract that sends byte requests for a named agent. SendAsync awaits a byte reply within a
 * timeout, while Post sends without a reply.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Framework.Gateway {
    [ServiceContract]
    public interface IGatewayModule {
        [OperationContract]
        Task<byte[]> SendAsync(byte[] request, string agentName, TimeSpan timeout);

        [OperationContract]
        void Post(byte[] request, string agentName);
    }
}
