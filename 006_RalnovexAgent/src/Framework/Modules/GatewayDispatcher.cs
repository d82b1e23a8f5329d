/*
 * Dispatcher for gateway targets: each message is wrapped in a default envelope and addressed to a
 * gateway URI built from the destination gateway name, the sending module's name and the message's
 * runtime type name.
 */
using Ralnovex.Agent.Messaging;

namespace Ralnovex.Agent.Framework.Modules
{
    public sealed class GatewayDispatcher : Dispatcher
    {
        public GatewayDispatcher(ModuleContext context)
            : base(context)
        {
        }

        protected override IMessageEnvelope CreateEnvelope(string destination, ModuleName moduleName, object message)
        {
            IMessageEnvelope envelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(message);
            envelope.Header.Destination = AgentUri.CreateGatewayUri(new GatewayName(destination), moduleName, message.GetType().Name);
            return envelope;
        }
    }
}
