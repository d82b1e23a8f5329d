/*
 * Serializable gateway connection states: Disconnected is zero and the default, followed by
 * connected, authorization, credential, server error and maintenance states.
 */
using System;

namespace Ralnovex.Agent.Framework {
    [Serializable]
    public enum GatewayConnectionState {
        Disconnected = 0,
        Connected,
        AuthorizationRequired,
        InvalidCredentials,
        ServerError,
        ServerMaintenance
    }
}
