/*
 * Handles one message envelope synchronously, given a cancellation token.
 */
using System.Threading;
using Ralnovex.Agent.Messaging;

namespace Ralnovex.Agent.Framework.Modules.Messages {
    public interface IMessageHandler {
        void Handle(IMessageEnvelope message, CancellationToken cancellationToken);
    }
}
