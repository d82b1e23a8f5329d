/*
 * Builds local private MSMQ queue paths for modules from the base class's test and context
 * prefixes plus the module name, and derives each module's retry queue path from that same main
 * path.
 */
using System;
using System.Globalization;

namespace Ralnovex.Agent.Messaging.Msmq
{
    /// <summary>
    /// Provides an MSMQ format name based on agent configurations.
    /// </summary>
    internal sealed class ModuleMsmqPathBuilder : MsmqPathBuilder<ModuleName>, IModulePathBuilder
    {
        private const String ModuleQueueFormat = @";{2}";
        private readonly String format;

        public ModuleMsmqPathBuilder(QueueFactoryContext context, Boolean testMode)
            : base(context, testMode)
        {
            format = @".\private$\{0}hl-{1};{2}";
        }

        public override String GetMessageQueuePath(ModuleName name)
        {
            // A name equal to default(ModuleName) is rejected here, and GetRetryQueuePath inherits
            // this check because it calls this method.
            if (name == default(ModuleName))
            {
                throw new ArgumentNullException(nameof(name));
            }

            return String.Format(CultureInfo.InvariantCulture, format, GetTestPrefix(), ContextPrefix, name.Name);
        }

        /// <summary>
        /// The retry path is the module path with "-retry" appended; a module path ending in ";m1"
        /// gives a retry path ending in ";m1-retry".
        /// </summary>
        public String GetRetryQueuePath(ModuleName name)
        {
            return GetMessageQueuePath(name) + "-retry";
        }
    }
}
