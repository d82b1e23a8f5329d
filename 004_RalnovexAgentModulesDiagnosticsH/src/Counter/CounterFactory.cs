/*
 * Builds performance counter adapters from a counter path. Creation of the Windows counter is
 * wrapped in a Lazy, so it only happens when that value is first requested.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Counter
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using Ralnovex.Agent.Modules.Diagnostics.Messages;
    using Ralnovex.Common.Utils.Adapters.Diagnostics;

    [ExcludeFromCodeCoverage]
    public class CounterFactory
    {
        public virtual IPerformanceCounter Create(CounterPath path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            // The final true opens the counter read-only. An unknown category, name or instance
            // therefore fails when the Lazy value is built, not during Create.
            return new PerformanceCounterAdapter(
                new Lazy<System.Diagnostics.PerformanceCounter>(
                    () => 
                      new System.Diagnostics.PerformanceCounter(
                          path.Category, path.Name, path.Instance, true)));
        }
    }
}
