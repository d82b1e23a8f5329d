/*
 * Answers clock-drift probes. An incoming ClockDriftMessage gets receive and transmit times from
 * the injected clock and is sent back to its source in a new envelope. Any other content type is
 * rejected with a ProtocolException.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Host
{
    using System;
    using System.ServiceModel;
    using System.Threading;

    using Ralnovex.Agent.Framework.Modules;
    using Ralnovex.Agent.Messaging;
    using Ralnovex.Agent.Modules.Diagnostics.Messages;
    using Ralnovex.Common.Utils.Adapters;

    [KnownMessageType(typeof(ClockDriftMessage))]
    internal sealed class ClockDriftHandler : AgentMessageHandler
    {
        private readonly DateTimeFactory dateTimeFactory;

        public ClockDriftHandler(DateTimeFactory dateTimeFactory)
        {
            if (dateTimeFactory == null)
            {
                throw new ArgumentNullException("dateTimeFactory");
            }

            this.dateTimeFactory = dateTimeFactory;
        }

        public override void Handle(IMessageEnvelope message, CancellationToken cancellationToken)
        {
            base.Handle(message, cancellationToken);

            // Currently the only supported content type...
            if (MessageEnvelopeFactory.Default.HasContentType<ClockDriftMessage>(message))
            {
                var clockDriftMessage =
                    MessageEnvelopeFactory.Default.ReadContentAs<ClockDriftMessage>(message);
                // The two timestamps come from back-to-back reads of the same clock, so they
                // differ only by the time between the reads. Fields the sender filled in travel
                // back unchanged in the same object.
                clockDriftMessage.RequestPacketReceiveTime = this.dateTimeFactory.UtcNow;
                clockDriftMessage.ResponsePacketTransmissionTime = this.dateTimeFactory.UtcNow;
                var responseMessage = MessageEnvelopeFactory.Default.CreateMessageEnvelope(clockDriftMessage);
                // Only the destination is set on the reply, taken from the request's source.
                responseMessage.Header.Destination = message.Header.Source;

                this.Post(responseMessage);
            }
            else
            {
                throw new ProtocolException("The message type is not supported: " + message.Header.Destination);
            }
        }
    }
}
