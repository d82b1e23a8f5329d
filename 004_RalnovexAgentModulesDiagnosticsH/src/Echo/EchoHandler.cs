/*
 * Echoes each message back to its sender. The same envelope is readdressed to its source, its
 * identifier moves to the correlation identifier, and a new GUID becomes its identifier.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Echo
{
    using System;
    using System.Threading;

    using Ralnovex.Agent.Framework.Modules;
    using Ralnovex.Agent.Modules.Diagnostics.Messages;
    using Ralnovex.Agent.Messaging;

    [KnownMessageAction("Echo")]
    internal sealed class EchoHandler : AgentMessageHandler
    {
        public override void Handle(IMessageEnvelope message, CancellationToken cancellationToken)
        {
            Log.DebugFormat("Processing message {0}", message.Header.Destination);
            
            var source = message.Header.Source;
            message.Header.Destination = source;
            // This must run before the identifier is replaced, so the reply still refers to the
            // request.
            message.Header.CorrelationIdentifier = message.Header.Identifier;
            message.Header.Identifier = Guid.NewGuid().ToString();

            Post(message);
        }
    }
}
