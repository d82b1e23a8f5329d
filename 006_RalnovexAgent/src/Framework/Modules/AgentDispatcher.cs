namespace Ralnovex.Agent.Framework.Modules
{
    using System.Collections.Concurrent;

    using Ralnovex.Agent.Messaging;
    using Ralnovex.Common;

    /// <summary>
    ///  Encapsulates methods for dispatching messages from the local agent to an external agent system.
    ///  All messages will be routed through one or more gateways.
    /// </summary>
    public sealed class AgentDispatcher : Dispatcher
    {
        /// <summary>
        ///  Initialises a new instance of the <see cref="AgentDispatcher" /> class.
        /// </summary>
        /// <param name="context">
        ///  The dispatcher context.
        /// </param>
        public AgentDispatcher(ModuleContext context)
            : base(context)
        {
        }

        /// <summary>
        /// The destination combines the target agent name, the module name and the runtime type
        /// name of the message. A message of type Ping ends in "Ping".
        /// </summary>
        protected override IMessageEnvelope CreateEnvelope(string destination, ModuleName moduleName, object message)
        {
            // The envelope is created without a destination, which is set just below.
            var envelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(message);

            envelope.Header.Destination =
                AgentUri.CreateAgentUri(new AgentName(destination), moduleName, message.GetType().Name);

            return envelope;
        }
    }
}
