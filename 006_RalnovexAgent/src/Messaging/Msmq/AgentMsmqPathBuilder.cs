/*
 * Builds the local private MSMQ queue path for an agent by filling one fixed format with the base
 * class's test prefix, its context prefix and the agent's name.
 */
using System;
using System.Globalization;

namespace Ralnovex.Agent.Messaging.Msmq
{
    /// <summary>
    /// Provides an MSMQ format name based on agent configurations.
    /// </summary>
    internal sealed class AgentMsmqPathBuilder : MsmqPathBuilder<AgentName>
    {
        private const String AgentQueueFormat = @";agent-{2}";
        private readonly String format;

        public AgentMsmqPathBuilder(QueueFactoryContext context, Boolean testMode)
            : base(context, testMode)
        {
            format = @".\private$\{0}hl-{1};agent-{2}";
        }

        public override String GetMessageQueuePath(AgentName name)
        {
            // A name equal to default(AgentName) is rejected before any formatting, so no path is
            // built without an agent segment.
            if (name == default(AgentName))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Invariant culture keeps the path the same under any thread culture; with test prefix
            // "t-", context prefix "ctx" and name "a1" the result is .\private$\t-hl-ctx;agent-a1.
            return String.Format(CultureInfo.InvariantCulture, format, GetTestPrefix(), ContextPrefix, name.Name);
        }
    }
}
