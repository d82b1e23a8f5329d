/*
 * Captures an agent's identity, display name, server address and gateway connection state. The raw
 * HTTP status code from a gateway call is turned into a GatewayConnectionState once, in the
 * constructor. Every setter is private and only the constructor assigns them, so an instance does
 * not change afterwards.
 */
using System;
using System.Net;

namespace Ralnovex.Agent.Framework
{
    [Serializable]
    public sealed class AgentStatus
    {
        public AgentStatus(AgentName agentName, string agentDisplayName, HttpStatusCode gatewayStatusCode, Uri serverAddress)
        {
            if (agentName == null)
            {
                throw new ArgumentNullException(paramName: nameof(agentName));
            }

            if (serverAddress == null)
            {
                throw new ArgumentNullException(paramName: nameof(serverAddress));
            }

            AgentName = agentName;
            AgentDisplayName = agentDisplayName;
            // The status code is mapped here and not kept, so later code can only see the derived
            // state.
            ConnectionState = ToGatewayConnectionState(gatewayStatusCode);
            ServerAddress = serverAddress;
        }

        public string AgentDisplayName { get; private set; }

        public AgentName AgentName { get; private set; }

        public GatewayConnectionState ConnectionState { get; private set; }

        public Uri ServerAddress { get; private set; }

        private static GatewayConnectionState ToGatewayConnectionState(HttpStatusCode gatewayStatusCode)
        {
            switch (gatewayStatusCode)
            {
            case HttpStatusCode.OK:
                return GatewayConnectionState.Connected;

            case HttpStatusCode.Forbidden:
                return GatewayConnectionState.AuthorizationRequired;

            case HttpStatusCode.Unauthorized:
                return GatewayConnectionState.InvalidCredentials;

            case HttpStatusCode.ServiceUnavailable:
                return GatewayConnectionState.ServerMaintenance;

            // Zero is not a named HttpStatusCode but is accepted as a constant, so a call that
            // yielded no status counts as Disconnected, the same as 404.
            case 0:
            case HttpStatusCode.NotFound:
                return GatewayConnectionState.Disconnected;

            default:
                // Any other 2xx code, e.g. 204, still counts as Connected; anything else left,
                // e.g. 302 or 500, becomes ServerError.
                if ((int)gatewayStatusCode >= 200 && (int)gatewayStatusCode < 300)
                {
                    return GatewayConnectionState.Connected;
                }

                return GatewayConnectionState.ServerError;
            }
        }
    }
}
