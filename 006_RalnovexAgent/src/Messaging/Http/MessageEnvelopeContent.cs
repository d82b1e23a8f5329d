/*
 * Makes an IMessageEnvelope usable as HTTP content, serialized by a formatter built from that same
 * envelope.
 */
using System;
using System.Net.Http;
using Ralnovex.Agent.Messaging.Serialisation;

namespace Ralnovex.Agent.Messaging.Http
{
    public sealed class MessageEnvelopeContent : ObjectContent<IMessageEnvelope>
    {
        public MessageEnvelopeContent(IMessageEnvelope value)
            : base(value, new MessageEnvelopeMediaTypeFormatter(value))
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName: nameof(value));
            }
        }
    }
}
