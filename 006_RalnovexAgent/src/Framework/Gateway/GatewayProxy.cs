/*
 * Lets callers exchange plain objects with a gateway channel: the request is serialized to bytes
 * through GatewayModuleServerService and sent under the agent's name, and SendAsync also
 * deserializes the returned bytes back into an object.
 */
using System.Threading.Tasks;

using Ralnovex.Common.ServiceModel.Simplex;

namespace Ralnovex.Agent.Framework.Gateway
{
    public static class GatewayProxy
    {
        public static void Post(ISimplexProxy<IGatewayModule> proxy, object request, string agentName)
        {
            byte[] requestObjectBytes = GatewayModuleServerService.SerializeObject(request);
            // Post reads no reply, so nothing is deserialized.
            proxy.Channel.Post(requestObjectBytes, agentName);
        }

        public static async Task<TResponse> SendAsync<TResponse>(ISimplexProxy<IGatewayModule> proxy, object request, string agentName, System.TimeSpan timeout)
        {
            byte[] requestObjectBytes = GatewayModuleServerService.SerializeObject(request);
            var responseContentBytes = await proxy.Channel.SendAsync(requestObjectBytes, agentName, timeout);
            var responseObject = GatewayModuleServerService.DeserializeObject(responseContentBytes);
            // The cast throws InvalidCastException when the reply is not a TResponse.
            return (TResponse) responseObject;
        }
    }
}
