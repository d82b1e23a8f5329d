/*
 * Holds a list of devices for scheduling, with start, stop and dispose.
 */
using System;
using System.Collections.Generic;

namespace Ralnovex.Driver.Samples
{
    public interface IScheduler<T> : IDisposable where T : IDevice
    {
        List<T> Items { get; }

        void Start();

        void Stop();
    }
}
