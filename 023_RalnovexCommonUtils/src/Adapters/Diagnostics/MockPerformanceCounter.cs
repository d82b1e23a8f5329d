/*
 * Implements IPerformanceCounter wholly in memory: the counter value is a plain long field, and
 * nothing touches the system performance counters. An initialised flag mirrors a real counter's
 * lifecycle. Accessing RawValue or reading CounterType sets the flag. Close, RemoveInstance and
 * any change to ReadOnly, CounterName, CategoryName or InstanceName clear it. InstanceLifetime can
 * only be set while the flag is clear, and every write to the value throws once ReadOnly is true.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Ralnovex.Common.Utils.Adapters.Diagnostics
{
    [ExcludeFromCodeCoverage]
    public class MockPerformanceCounter : IPerformanceCounter
    {
        /// <summary>
        /// InstanceLifetime is the only member that consults this flag.
        /// </summary>
        private bool initialised;
        private long rawValue;
        private bool readOnly;
        private readonly PerformanceCounterType counterType;
        private string counterName;
        private PerformanceCounterInstanceLifetime instanceLifetime;
        private string categoryName;
        private string instanceName;

        #region Constructors

        public MockPerformanceCounter(PerformanceCounterType counterType)
        {
            this.counterType = counterType;
            categoryName = string.Empty;
            counterName = string.Empty;
            instanceName = string.Empty;
        }

        #endregion

        #region IDisposable Members

        void IDisposable.Dispose()
        {
        }

        #endregion

        #region IPerformanceCounter Members

        public bool ReadOnly
        {
            get { return readOnly; }
            set
            {
                // Only a real change resets the initialised state; assigning the current value
                // does nothing.
                if (readOnly != value)
                {
                    readOnly = value;
                    Close();
                }
            }
        }

        public long RawValue
        {
            get
            {
                Initialise();

                return rawValue;
            }
            set
            {
                // The read-only check runs before Initialise, so a rejected write leaves the
                // initialised state as it was.
                ThrowIfReadOnly();

                Initialise();

                rawValue = value;
            }
        }

        public void Close()
        {
            initialised = false;
        }

        public long Decrement()
        {
            return IncrementBy(-1);
        }

        public long Increment()
        {
            return IncrementBy(1);
        }

        /// <summary>
        /// Reads and writes through RawValue, so the read-only check applies, and a read-only
        /// counter throws InvalidOperationException. From 10, IncrementBy(5) stores and returns 15;
        /// Decrement passes -1.
        /// </summary>
        public long IncrementBy(long value)
        {
            RawValue += value;
            return RawValue;
        }

        public PerformanceCounterType CounterType
        {
            get
            {
                Initialise();

                return counterType;
            }
        }
        public PerformanceCounterInstanceLifetime InstanceLifetime
        {
            get { return instanceLifetime; }
            set
            {
                // Accepts only values from Global through Process; anything else throws before the
                // initialised check.
                if (value > PerformanceCounterInstanceLifetime.Process || value < PerformanceCounterInstanceLifetime.Global)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                if (initialised)
                {
                    throw new InvalidOperationException();
                }

                instanceLifetime = value;
            }
        }

        public string CounterName
        {
            get { return counterName; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                // Names compare ordinal and case-insensitively, so a change of case alone keeps
                // the old spelling and does not reset the state.
                if (!StringComparer.OrdinalIgnoreCase.Equals(counterName, value))
                {
                    counterName = value;
                    Close();
                }
            }
        }

        public void RemoveInstance()
        {
            ThrowIfReadOnly();

            initialised = false;
        }

        /// <summary>
        /// Always returns 0, whatever the raw value is.
        /// </summary>
        public float NextValue()
        {
            return default(float);
        }

        public string CategoryName
        {
            get { return categoryName; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (!StringComparer.OrdinalIgnoreCase.Equals(categoryName, value))
                {
                    categoryName = value;
                    Close();
                }
            }
        }

        public string InstanceName
        {
            get { return instanceName; }
            set
            {
                // No null check here; null is stored when the current name is not null.
                if (!StringComparer.OrdinalIgnoreCase.Equals(instanceName, value))
                {
                    instanceName = value;
                    Close();
                }
            }
        }

        #endregion

        private void Initialise()
        {
            initialised = true;
        }

        private void ThrowIfReadOnly()
        {
            if (ReadOnly)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
