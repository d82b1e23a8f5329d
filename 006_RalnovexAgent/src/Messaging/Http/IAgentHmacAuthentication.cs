/*
 * HMAC contract for agent HTTP requests. One HashRequestAsync overload uses an activation code,
 * and the other uses an agent name and message id; both take a client address and an HMAC key.
 * Response authentication headers are parsed by a Try method that reports success as a bool.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Ralnovex.Agent.Security;

namespace Ralnovex.Agent.Messaging.Http {
    public interface IAgentHmacAuthentication {
        bool TryParseResponseAuthenticationHeaders(
            HttpResponseMessage response,
            out AgentAuthenticationResponseHeaders responseAuthenticationHeaders);

        Task HashRequestAsync(
            HttpRequestMessage request,
            ActivationCode activationCode,
            IPAddress clientAddress,
            byte[] hmacKey);

        Task HashRequestAsync(
            HttpRequestMessage request,
            AgentName agentName,
            IPAddress clientAddress,
            long messageId,
            byte[] hmacKey);
    }
}
