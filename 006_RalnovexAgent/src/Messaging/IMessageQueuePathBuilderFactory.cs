/*
 * Hands out path builders for agent names, module names and fixed agent queues. Test mode stays
 * off for each unless requested.
 */
namespace Ralnovex.Agent.Messaging {
    public interface IMessageQueuePathBuilderFactory {
        IMessageQueuePathBuilder<AgentName> GetAgentMessageQueuePathBuilder(bool testMode = false);
        IModulePathBuilder GetModuleMessageQueuePathBuilder(bool testMode = false);
        IMessageQueuePathBuilder<AgentQueue> GetMessageQueuePathBuilder(bool testMode = false);
    }
}
