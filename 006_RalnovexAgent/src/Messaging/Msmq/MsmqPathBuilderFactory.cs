/*
 * Hands out queue path builders for one context, agent or gateway. Each factory builds six
 * builders up front: a normal and a test-mode one for agents, modules and fixed queues. The
 * getters only choose within a pair by the testMode flag, returning the same instance on every
 * call. Two shared factories, one per context, are created lazily on first use.
 */
using System.Threading;

namespace Ralnovex.Agent.Messaging.Msmq
{
    public sealed class MsmqPathBuilderFactory : IMessageQueuePathBuilderFactory
    {
        private static IMessageQueuePathBuilderFactory agentFactory;
        private static IMessageQueuePathBuilderFactory gatewayFactory;

        /// <summary>
        /// EnsureInitialized may run the create method more than once when threads race, but only
        /// one result is stored and returned to all of them.
        /// </summary>
        public static IMessageQueuePathBuilderFactory Agent => LazyInitializer.EnsureInitialized(ref agentFactory, CreateAgentPathBuilderFactory);

        public static IMessageQueuePathBuilderFactory Gateway => LazyInitializer.EnsureInitialized(ref gatewayFactory, CreateGatewayPathBuilderFactory);

        private readonly IMessageQueuePathBuilder<AgentName> agentPathBuilder;
        private readonly IModulePathBuilder modulePathBuilder;
        private readonly IMessageQueuePathBuilder<AgentQueue> queuePathBuilder;
        private readonly IMessageQueuePathBuilder<AgentName> testModeAgentPathBuilder;
        private readonly IModulePathBuilder testModeModulePathBuilder;
        private readonly IMessageQueuePathBuilder<AgentQueue> testModeQueuePathBuilder;

        /// <summary>
        /// Returns a fresh factory on each call, separate from the one behind Agent.
        /// </summary>
        public static IMessageQueuePathBuilderFactory CreateAgentPathBuilderFactory()
        {
            return new MsmqPathBuilderFactory(QueueFactoryContext.Agent);
        }

        public static IMessageQueuePathBuilderFactory CreateGatewayPathBuilderFactory()
        {
            return new MsmqPathBuilderFactory(QueueFactoryContext.Gateway);
        }

        private MsmqPathBuilderFactory(QueueFactoryContext context)
        {
            this.agentPathBuilder = new AgentMsmqPathBuilder(context, testMode: false);
            this.testModeAgentPathBuilder = new AgentMsmqPathBuilder(context, testMode: true);

            this.modulePathBuilder = new ModuleMsmqPathBuilder(context, testMode: false);
            this.testModeModulePathBuilder = new ModuleMsmqPathBuilder(context, testMode: true);

            // This is the non-generic builder for AgentQueue values such as Gateway and Broker.
            this.queuePathBuilder = new MsmqPathBuilder(context, testMode: false);
            this.testModeQueuePathBuilder = new MsmqPathBuilder(context, testMode: true);
        }

        /// <summary>
        /// testMode defaults to false, so callers get the normal builder unless they ask for the
        /// test one.
        /// </summary>
        public IMessageQueuePathBuilder<AgentName> GetAgentMessageQueuePathBuilder(bool testMode = false)
        {
            if (!testMode)
            {
                return agentPathBuilder;
            }

            return testModeAgentPathBuilder;
        }

        public IMessageQueuePathBuilder<AgentQueue> GetMessageQueuePathBuilder(bool testMode = false)
        {
            if (!testMode)
            {
                return queuePathBuilder;
            }

            return testModeQueuePathBuilder;
        }

        public IModulePathBuilder GetModuleMessageQueuePathBuilder(bool testMode = false)
        {
            if (!testMode)
            {
                return modulePathBuilder;
            }

            return testModeModulePathBuilder;
        }
    }
}
