/*
 * Creates MockPerformanceCounter objects so that code using IPerformanceCounterFactory can run
 * without system performance counters. Each Create overload rejects null category and counter
 * names, then returns a new NumberOfItems64 counter set up through an object initializer. The
 * overloads without a readOnly flag make the counter read-only. TryRemoveInstances only checks its
 * argument, and CounterExists reports true for any non-empty category.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Ralnovex.Common.Utils.Adapters.Diagnostics
{
    [ExcludeFromCodeCoverage]
    public class MockPerformanceCounterFactory : IPerformanceCounterFactory
    {
        #region IPerformanceCounterFactory Members

        public IPerformanceCounter Create(string categoryName, string counterName)
        {
            if (categoryName == null)
            {
                throw new ArgumentNullException(nameof(categoryName));
            }

            if (counterName == null)
            {
                throw new ArgumentNullException(nameof(counterName));
            }

            return new MockPerformanceCounter(PerformanceCounterType.NumberOfItems64)
            {
                ReadOnly = true
            };
        }

        /// <summary>
        /// Unlike the two- and three-argument overloads, this one lets the caller choose a
        /// read-only or writable counter.
        /// </summary>
        public IPerformanceCounter Create(string categoryName, string counterName, bool readOnly)
        {
            if (categoryName == null)
            {
                throw new ArgumentNullException(nameof(categoryName));
            }

            if (counterName == null)
            {
                throw new ArgumentNullException(nameof(counterName));
            }

            // The order of the setters does not matter here: each setter's Close only clears an
            // initialised flag that is still false on a new counter.
            return new MockPerformanceCounter(PerformanceCounterType.NumberOfItems64)
            {
                CounterName = counterName,
                CategoryName = categoryName,
                ReadOnly = readOnly
            };
        }

        /// <summary>
        /// instanceName is not checked, so null is stored as given.
        /// </summary>
        public IPerformanceCounter Create(string categoryName, string counterName, string instanceName)
        {
            if (categoryName == null)
            {
                throw new ArgumentNullException(nameof(categoryName));
            }

            if (counterName == null)
            {
                throw new ArgumentNullException(nameof(counterName));
            }

            return new MockPerformanceCounter(PerformanceCounterType.NumberOfItems64)
            {
                CounterName = counterName,
                CategoryName = categoryName,
                InstanceName = instanceName,
                ReadOnly = true
            };
        }

        public IPerformanceCounter Create(string categoryName, string counterName, string instanceName, bool readOnly)
        {
            if (categoryName == null)
            {
                throw new ArgumentNullException(nameof(categoryName));
            }

            if (counterName == null)
            {
                throw new ArgumentNullException(nameof(counterName));
            }

            return new MockPerformanceCounter(PerformanceCounterType.NumberOfItems64)
            {
                CounterName = counterName,
                CategoryName = categoryName,
                InstanceName = instanceName,
                ReadOnly = readOnly
            };
        }

        /// <summary>
        /// Only checks the argument; there are no instances to remove.
        /// </summary>
        public void TryRemoveInstances(string categoryName)
        {
            if (categoryName == null)
            {
                throw new ArgumentNullException(nameof(categoryName));
            }
        }

        /// <summary>
        /// The counter name comes first, as in PerformanceCounterCategory.CounterExists. An empty
        /// counter name is allowed; an empty category is not.
        /// </summary>
        public bool CounterExists(string counterName, string categoryName)
        {
            if (counterName == null)
            {
                throw new ArgumentNullException(nameof(counterName));
            }

            if (categoryName == null)
            {
                throw new ArgumentNullException(nameof(categoryName));
            }

            if (categoryName.Length == 0)
            {
                throw new ArgumentException("Category name was empty.", nameof(categoryName));
            }

            // Any non-empty category and counter pair is reported as existing.
            return true;
        }

        #endregion
    }
}
