/*
 * Builds a WatchManager for counter configurations, pairing a CounterWatchFactory bound to the
 * module context with the module's cancellation token; Create is virtual for substitution.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Counter
{
    using System;
    using Ralnovex.Agent.Framework.Modules;
    using Ralnovex.Agent.Modules.Diagnostics.Messages;

    public class CounterWatchManagerFactory
    {
        public virtual IWatchManager<CounterConfiguration> Create(ModuleContext moduleContext)
        {
            if (moduleContext == null)
            {
                throw new ArgumentNullException("moduleContext");
            }

            var watchFactory = new CounterWatchFactory(moduleContext);
            return new WatchManager<CounterConfiguration>(watchFactory, moduleContext.CancellationToken);
        }
    }
}
