/*
 * Creates an ITimer from a callback, its state object, a first due time and a repeat period.
 */
using System;
using System.Threading;

namespace Ralnovex.Common.Utils.Adapters.Threading
{
    public interface ITimerFactory
    {
        ITimer Create(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period);
    }
}
