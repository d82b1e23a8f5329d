/*
 * Builds a Timer from the given settings and returns it wrapped in a TimerAdapter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

// ReSharper disable once CheckNamespace
namespace Ralnovex.Common.Utils.Adapters.Threading
{
    [ExcludeFromCodeCoverage]
    public class TimerFactory : ITimerFactory
    {
        public ITimer Create(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period)
        {
            // The timer starts counting dueTime as soon as it is constructed here.
            return new TimerAdapter(new Timer(callback, state, dueTime, period));
        }
    }
}
