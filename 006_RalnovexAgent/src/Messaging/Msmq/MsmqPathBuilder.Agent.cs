/*
 * Builds local private MSMQ queue paths for the agent's fixed queues, combining the optional test
 * prefix, the context prefix from the base class and a per-queue name.
 */
using System.ComponentModel;
using System.Globalization;

namespace Ralnovex.Agent.Messaging.Msmq
{
    internal sealed class MsmqPathBuilder : MsmqPathBuilder<AgentQueue>
    {
        private const string QueueDeadLetter = "unroutable";
        private const string QueueGateway = "gateway";
        private const string QueueModuleController = "modulecontroller";
        private const string QueuePoison = "poison";
        private const string RalnovexQueueFormat = ";{2}";

        private readonly string brokerFormat;
        private readonly string format;

        public MsmqPathBuilder(QueueFactoryContext context, bool testMode)
            : base(context, testMode)
        {
            this.brokerFormat = UnversionedQueueFormat;
            // Adding the name slot gives e.g. .\private$\hl-agent;gateway for the Gateway queue,
            // or .\private$\test-hl-agent;gateway in test mode.
            this.format = ".\\private$\\{0}hl-{1}" + RalnovexQueueFormat;
        }

        public override string GetMessageQueuePath(AgentQueue queue)
        {
            if (queue == AgentQueue.Broker)
            {
                // The broker queue has no name part, e.g. .\private$\hl-gateway in the Gateway
                // context.
                return string.Format(CultureInfo.InvariantCulture, brokerFormat, GetTestPrefix(), ContextPrefix);
            }

            string name = GetQueueName(queue);
            return string.Format(CultureInfo.InvariantCulture, format, GetTestPrefix(), ContextPrefix, name);
        }

        private static string GetQueueName(AgentQueue queue)
        {
            switch (queue)
            {
            case AgentQueue.Gateway:
                return QueueGateway;
            case AgentQueue.ModuleController:
                return QueueModuleController;
            case AgentQueue.Poison:
                return QueuePoison;
            case AgentQueue.DeadLetter:
                return QueueDeadLetter;
            default:
                // Broker is handled before this switch, and any other unlisted value throws.
                throw new InvalidEnumArgumentException(argumentName: "queue", invalidValue: (int)queue, enumClass: typeof(AgentQueue));
            }
        }
    }
}
