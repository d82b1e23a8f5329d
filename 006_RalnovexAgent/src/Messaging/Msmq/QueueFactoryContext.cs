/*
 * Queue factory contexts: Agent starts at one, so Gateway is two, and zero has no name.
 */
namespace Ralnovex.Agent.Messaging.Msmq {
    public enum QueueFactoryContext {
        Agent = 1,
        Gateway
    }
}
