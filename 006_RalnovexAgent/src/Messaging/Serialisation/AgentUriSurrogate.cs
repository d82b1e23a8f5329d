/*
 * A protobuf-net surrogate that carries an AgentUri as its plain Uri in field 1, with implicit
 * conversions both ways that map null to null.
 */
using ProtoBuf;
using System;

namespace Ralnovex.Agent.Messaging.Serialisation
{
    [ProtoContract]
    public struct AgentUriSurrogate
    {
        [ProtoMember(1)]
        public Uri AgentUri { get; set; }

        public static implicit operator AgentUri(AgentUriSurrogate surrogate)
        {
            return surrogate.AgentUri is null ? null : new AgentUri(surrogate.AgentUri);
        }

        /// <summary>
        /// The struct itself is never null, so a null AgentUri becomes a surrogate whose Uri is
        /// null.
        /// </summary>
        public static implicit operator AgentUriSurrogate(AgentUri value)
        {
            return new AgentUriSurrogate { AgentUri = value != null ? value.Uri : null };
        }
    }
}
