/*
 * Envelope decorator that stamps a fixed source URI on envelopes after the base decoration runs.
 * It does this only when the header has no source yet, so a source set earlier is kept.
 */
using System;
using Ralnovex.Agent.Messaging;

namespace Ralnovex.Agent.Framework.Modules
{
    public sealed class MessageDecorator : Decorator<IMessageEnvelope>
    {
        readonly AgentUri source;

        public MessageDecorator(AgentUri source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            this.source = source;
        }

        public override void Decorate(IMessageEnvelope obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            base.Decorate(obj);
            if (obj.Header.Source == null)
            {
                obj.Header.Source = source;
            }
        }
    }
}
