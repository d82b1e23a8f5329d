/*
 * Builds a ModuleHost and all its collaborators for one module. These are a router that sends
 * through the broker queue, the module's context and instance, a receiver on the module's incoming
 * queue, a poison message handler and two interceptors. Create is the entry point, and each
 * private helper opens its own queues from the path builders.
 */
namespace Ralnovex.Agent.Framework.Modules
{
    using System;
    using System.Messaging;
    using System.Threading;
    using Configuration;
    using Routers;
    using log4net;
    using Agent.Messaging;
    using Agent.Messaging.Serialisation;
    using Common.Messaging;
    using Common.Messaging.Msmq;
    using Common.Utils.Adapters.Configuration;

    internal sealed class ModuleHostFactory : IModuleHostFactory
    {
        private readonly IConfigurationFactory configurationFactory;        
        
        private readonly IMessageQueuePathBuilderFactory pathBuilderFactory;
        private readonly IMessageQueueFactory<MsmqMessageHandle> queueFactory;
        private readonly AgentUri uri;

        public ModuleHostFactory(AgentUri uri, IMessageQueuePathBuilderFactory pathBuilderFactory, IMessageQueueFactory<MsmqMessageHandle> queueFactory, 
            IConfigurationFactory configurationFactory)
        {
            if (uri == null) throw new ArgumentNullException("uri");
            this.uri = uri;

            if (pathBuilderFactory == null) throw new ArgumentNullException("pathBuilderFactory");
            this.pathBuilderFactory = pathBuilderFactory;
            
            if (queueFactory == null) throw new ArgumentNullException("queueFactory");
            this.queueFactory = queueFactory;
            
            if (configurationFactory == null) throw new ArgumentNullException("configurationFactory");
            this.configurationFactory = configurationFactory;
        }
        

        /// <summary>
        /// Order matters: the router manager must exist before the context, and the context before
        /// moduleFactory, because the module is built from the context. The same correlation
        /// interceptor instance goes both to the router and to the host. The host runs the
        /// interceptors in order: correlation first, then the test message interceptor.
        /// </summary>
        public ModuleHost Create(ModuleName moduleName, Func<ModuleContext, CancellationToken, IAgentModule> moduleFactory, Version upgradeFrom, CancellationToken cancellationToken)
        {
            if (moduleName == null) throw new ArgumentNullException("moduleName");
            if (moduleFactory == null) throw new ArgumentNullException("moduleFactory");

            CorrelationInterceptor correlationInterceptor = new CorrelationInterceptor();
            Decorator<IMessageEnvelope> decorator = Decorator<IMessageEnvelope>.CreatePipeline(new MessageDecorator(uri), new MessageLogDecorator());

            var routerManager = CreateRouterManager(correlationInterceptor, decorator);
            ModuleContext context = new ModuleContext(moduleName, routerManager, upgradeFrom, cancellationToken);
            IAgentModule agentModule = moduleFactory(context, cancellationToken);

            var interceptor = new TestMessageInterceptor(routerManager);            

            string incomingQueuePath = pathBuilderFactory.GetModuleMessageQueuePathBuilder(false).GetMessageQueuePath(moduleName);

            var incomingQueue = queueFactory.OpenReceiver(incomingQueuePath, MessageEnvelopeMsmqSerialiser.Instance);
            var poisonMessageHandler = CreatePoisonMessageHandler(moduleName);
            ModuleHost moduleHost = new ModuleHost(context, agentModule, incomingQueue, new IMessageInterceptor[] { correlationInterceptor, interceptor }, poisonMessageHandler, cancellationToken);
            
            return moduleHost;
        }

        /// <summary>
        /// Opens three receivers with the shared serialiser: the module queue, the agent-wide
        /// poison queue and the module's retry queue. The module queue opened here is separate from
        /// the receiver the host reads. Queue settings come from the default configuration, falling
        /// back to a new section with its defaults when none is present.
        /// </summary>
        private IPoisonMessageHandler CreatePoisonMessageHandler(ModuleName moduleName)
        {
            string messageQueuePath = pathBuilderFactory.GetModuleMessageQueuePathBuilder(false).GetMessageQueuePath(moduleName);
            string poisonMessageQueuePath = pathBuilderFactory.GetMessageQueuePathBuilder(false).GetMessageQueuePath(AgentQueue.Poison);
            string moduleRetryMessageQueuePath = pathBuilderFactory.GetModuleMessageQueuePathBuilder(false).GetRetryQueuePath(moduleName);

            MessageEnvelopeMsmqSerialiser serialiser = MessageEnvelopeMsmqSerialiser.Instance;
            IMessageQueueReceiver<MsmqMessageHandle> moduleReceiver = queueFactory.OpenReceiver(messageQueuePath, serialiser);
            IMessageQueueReceiver<MsmqMessageHandle> poisonReceiver = queueFactory.OpenReceiver(poisonMessageQueuePath, serialiser);
            IMessageQueueReceiver<MsmqMessageHandle> receiver = queueFactory.OpenReceiver(moduleRetryMessageQueuePath, serialiser);  // Receiver based on module queue format!

            IConfiguration configuration = configurationFactory.Create(System.Configuration.ConfigurationUserLevel.None);
            QueueConfigurationSection queueSettings = configuration.GetSection<QueueConfigurationSection>() ?? new QueueConfigurationSection();

            return new PoisonMessageHandler(queueSettings, moduleReceiver, receiver, poisonReceiver);
        }



        /// <summary>
        /// All messages the module sends go to the agent's broker queue, through the decorator
        /// pipeline built in Create from the agent uri and a logging decorator.
        /// </summary>
        private IRouterManager CreateRouterManager(ICorrelationInterceptor interceptor, IDecorator<IMessageEnvelope> decorator)
        {
            string brokerQueue = pathBuilderFactory.GetMessageQueuePathBuilder(false).GetMessageQueuePath(AgentQueue.Broker);
            IMessageQueueSender sender = queueFactory.OpenSender(brokerQueue, MessageEnvelopeMsmqSerialiser.Instance);
            IMessageRouter router = new MessageRouter(sender, interceptor, decorator);

            return new AgentModuleRouterManager(router);
        }
    }
}
