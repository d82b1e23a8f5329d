/*
 * Module contract: initialize with a ModuleContext, handle messages, and Wait.
 */
using Ralnovex.Agent.Framework.Modules.Messages;

namespace Ralnovex.Agent.Framework.Modules {
    public interface IAgentModule : IMessageHandler {
        void Initialize(ModuleContext context);
        void Wait();
    }
}
