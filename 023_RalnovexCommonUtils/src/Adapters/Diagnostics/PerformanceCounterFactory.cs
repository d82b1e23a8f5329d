/*
 * Produces PerformanceCounterAdapter instances whose PerformanceCounter is built on first use from
 * the arguments captured here, so Create itself never touches the performance counter system.
 * TryRemoveInstances goes through each instance of a category and removes it, logging failures
 * through log4net instead of throwing. CounterExists forwards to PerformanceCounterCategory.
 */
using log4net;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;

namespace Ralnovex.Common.Utils.Adapters.Diagnostics
{
    [ExcludeFromCodeCoverage]
    public class PerformanceCounterFactory : IPerformanceCounterFactory
    {
        /// <summary>
        /// A logger named after this class, shared by all instances.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public IPerformanceCounter Create(string categoryName, string counterName)
        {
            // The arguments are only captured; invalid names surface as exceptions on the
            // adapter's first member access, not from Create.
            var lazyPerformanceCounter = new Lazy<PerformanceCounter>(() => new PerformanceCounter(categoryName, counterName));

            return new PerformanceCounterAdapter(lazyPerformanceCounter);
        }

        public IPerformanceCounter Create(string categoryName, string counterName, bool readOnly)
        {
            var lazyPerformanceCounter = new Lazy<PerformanceCounter>(() => new PerformanceCounter(categoryName, counterName, readOnly));

            return new PerformanceCounterAdapter(lazyPerformanceCounter);
        }

        public IPerformanceCounter Create(string categoryName, string counterName, string instanceName)
        {
            var lazyPerformanceCounter = new Lazy<PerformanceCounter>(() => new PerformanceCounter(categoryName, counterName, instanceName));

            return new PerformanceCounterAdapter(lazyPerformanceCounter);
        }

        public IPerformanceCounter Create(string categoryName, string counterName, string instanceName, bool readOnly)
        {
            var lazyPerformanceCounter = new Lazy<PerformanceCounter>(() => new PerformanceCounter(categoryName, counterName, instanceName, readOnly));

            return new PerformanceCounterAdapter(lazyPerformanceCounter);
        }

        public void TryRemoveInstances(string categoryName)
        {
            // Built outside the try, so an exception from this constructor reaches the caller
            // instead of being logged.
            var counterCategory = new PerformanceCounterCategory(categoryName);

            try
            {
                foreach (var instanceName in counterCategory.GetInstanceNames())
                {
                    foreach (var performanceCounter in counterCategory.GetCounters(instanceName))
                    {
                        // A counter must be writable for RemoveInstance to succeed. An exception
                        // here falls outside the inner try, so the outer handler logs it and the
                        // remaining loop stops.
                        performanceCounter.ReadOnly = false;

                        try
                        {
                            // An InvalidOperationException is ignored. Any other exception is
                            // logged with the category, counter and instance names, and the loop
                            // moves on to the next counter.
                            performanceCounter.RemoveInstance();
                        }
                        catch (InvalidOperationException)
                        {
                            // expected in some cases
                        }
                        catch (Exception ex)
                        {
                            var message = string.Format(CultureInfo.InvariantCulture, "Could not remove performance counter: CategoryName={0} CounterName={1} InstanceName={2}", categoryName, performanceCounter.CounterName, performanceCounter.InstanceName);
                            log.Warn(message, ex);
                        }
                        finally
                        {
                            // Each counter from GetCounters is disposed, whether or not removal
                            // succeeded.
                            performanceCounter.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var message = string.Format(CultureInfo.InvariantCulture, "Could not remove performance counter: CategoryName={0}", categoryName);
                log.Warn(message, ex);
            }
        }

        public bool CounterExists(string counterName, string categoryName)
        {
            return PerformanceCounterCategory.CounterExists(counterName, categoryName);
        }
    }
}
