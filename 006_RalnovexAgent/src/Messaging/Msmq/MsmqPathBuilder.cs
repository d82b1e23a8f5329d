/*
 * Base for MSMQ path builders. It fixes at construction the context prefix and whether paths carry
 * the test- prefix, and subclasses format their paths from these.
 */
using System.ComponentModel;

namespace Ralnovex.Agent.Messaging.Msmq
{
    internal abstract class MsmqPathBuilder<TName> : IMessageQueuePathBuilder<TName>
    {
        /// <summary>
        /// {0} is the test prefix and {1} the context prefix, e.g. .\private$\test-hl-agent.
        /// </summary>
        protected const string UnversionedQueueFormat = ".\\private$\\{0}hl-{1}";
        private const string AgentPrefix = "agent";
        private const string GatewayPrefix = "gateway";
        private const string TestPrefix = "test-";
        private readonly QueueFactoryContext context;
        private readonly string contextPrefix;
        private readonly bool testMode;

        public abstract string GetMessageQueuePath(TName name);

        public bool TestMode => testMode;

        public QueueFactoryContext Context => context;

        protected string ContextPrefix => contextPrefix;

        protected string GetTestPrefix()
        {
            if (!TestMode)
            {
                // Outside test mode the prefix slot is empty, so the formats need no separate
                // case.
                return string.Empty;
            }

            return TestPrefix;
        }

        protected MsmqPathBuilder(QueueFactoryContext context, bool testMode)
        {
            switch (context)
            {
            case QueueFactoryContext.Agent:
                contextPrefix = AgentPrefix;
                break;
            case QueueFactoryContext.Gateway:
                contextPrefix = GatewayPrefix;
                break;
            default:
                // Only Agent and Gateway are valid; any other value is rejected before any field
                // is set.
                throw new InvalidEnumArgumentException(argumentName: nameof(context), invalidValue: (int)context, enumClass: context.GetType());
            }

            this.context = context;
            this.testMode = testMode;
        }
    }
}
