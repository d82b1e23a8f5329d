/*
 * Wraps a lazily created System.Diagnostics.PerformanceCounter behind IPerformanceCounter. Every
 * member except Close, RemoveInstance and Dispose reads the Lazy value, so the first such access
 * builds the real counter. Those three check IsValueCreated first and do nothing if no counter
 * exists yet.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Ralnovex.Common.Utils.Adapters.Diagnostics
{
    [ExcludeFromCodeCoverage]
    public sealed class PerformanceCounterAdapter : IPerformanceCounter
    {
        /// <summary>
        /// Owned by this adapter; disposing the adapter closes the counter only if it was ever
        /// created.
        /// </summary>
        private readonly Lazy<PerformanceCounter> lazyPerformanceCounter;

        public PerformanceCounterAdapter(Lazy<PerformanceCounter> performanceCounter)
        {
            if (performanceCounter == null)
            {
                throw new ArgumentNullException(nameof(performanceCounter));
            }

            lazyPerformanceCounter = performanceCounter;
        }

        #region IPerformanceCounter Members

        public bool ReadOnly
        {
            get { return PerformanceCounter.ReadOnly; }
            // Setting a property also forces creation, so values set here apply after the counter
            // has been built from the factory's arguments.
            set { PerformanceCounter.ReadOnly = value; }
        }

        public long RawValue
        {
            get { return PerformanceCounter.RawValue; }
            set { PerformanceCounter.RawValue = value; }
        }

        public void Close()
        {
            // Skips creation, so closing an adapter that was never used does not build a counter
            // just to close it.
            if (lazyPerformanceCounter.IsValueCreated)
            {
                PerformanceCounter.Close();
            }
        }

        public long Decrement()
        {
            return PerformanceCounter.Decrement();
        }

        public long Increment()
        {
            return PerformanceCounter.Increment();
        }

        public long IncrementBy(long value)
        {
            return PerformanceCounter.IncrementBy(value);
        }

        public PerformanceCounterType CounterType => PerformanceCounter.CounterType;

        public PerformanceCounterInstanceLifetime InstanceLifetime
        {
            get { return PerformanceCounter.InstanceLifetime; }
            set { PerformanceCounter.InstanceLifetime = value; }
        }

        public string CounterName
        {
            get { return PerformanceCounter.CounterName; }
            set { PerformanceCounter.CounterName = value; }
        }

        public void RemoveInstance()
        {
            // Same guard as Close: if no counter was created, there is no instance to remove.
            if (lazyPerformanceCounter.IsValueCreated)
            {
                PerformanceCounter.RemoveInstance();
            }
        }

        public float NextValue()
        {
            return PerformanceCounter.NextValue();
        }

        public string CategoryName
        {
            get { return PerformanceCounter.CategoryName; }
            set { PerformanceCounter.CategoryName = value; }
        }

        public string InstanceName
        {
            get { return PerformanceCounter.InstanceName; }
            set { PerformanceCounter.InstanceName = value; }
        }

        #endregion
        
        /// <summary>
        /// A Lazy&lt;T&gt; built from a factory delegate is thread-safe and caches any exception
        /// that delegate throws, so a failed construction fails every later access the same way.
        /// </summary>
        private PerformanceCounter PerformanceCounter => lazyPerformanceCounter.Value;
        
        #region IDisposable Members

        void IDisposable.Dispose()
        {
            Close();
        }

        #endregion
    }
}
