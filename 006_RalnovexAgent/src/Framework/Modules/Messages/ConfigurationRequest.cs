/*
 * Serializable message type that carries no data.
 */
using System;

namespace Ralnovex.Agent.Framework.Modules.Messages {
    [Serializable]
    public sealed class ConfigurationRequest {
        public ConfigurationRequest() {
        }
    }
}
