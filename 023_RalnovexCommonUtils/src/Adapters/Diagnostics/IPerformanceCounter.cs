/*
 * Describes a disposable counter with the members of System.Diagnostics.PerformanceCounter. It
 * reads and sets the raw value, steps it up or down or by an amount, takes the next sample, and
 * reports its type and its category, counter and instance names.
 */
using System;
using System.Diagnostics;

namespace Ralnovex.Common.Utils.Adapters.Diagnostics
{
    public interface IPerformanceCounter : IDisposable
    {
        bool ReadOnly { get; }

        long RawValue { get; set; }

        void Close();

        long Decrement();

        long Increment();

        long IncrementBy(long value);

        PerformanceCounterType CounterType { get; }

        string CounterName { get; }

        void RemoveInstance();

        float NextValue();

        string CategoryName { get; }

        string InstanceName { get; }

    }
}
