/*
 * Builds queue path strings from a typed name and reports test mode and factory context. The
 * module variant adds retry queue paths.
 */
using Ralnovex.Agent.Messaging.Msmq;

namespace Ralnovex.Agent.Messaging {
    public interface IMessageQueuePathBuilder<in TName> {
        bool TestMode { get; }
        QueueFactoryContext Context { get; }
        string GetMessageQueuePath(TName name);
    }

    public interface IModulePathBuilder : IMessageQueuePathBuilder<ModuleName> {
        string GetRetryQueuePath(ModuleName name);
    }
}
