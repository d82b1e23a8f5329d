/*
 * Wraps a System.Threading.Timer as ITimer. The adapter derives from MarshalByRefObject, so it can
 * be passed across application domains, and it reports the wrapped timer's lifetime lease as its
 * own.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

// ReSharper disable once CheckNamespace
namespace Ralnovex.Common.Utils.Adapters.Threading
{
    [ExcludeFromCodeCoverage]
    internal sealed class TimerAdapter : MarshalByRefObject, ITimer
    {
        private readonly Timer timer;

        public TimerAdapter(Timer timer)
        {
            if (timer == null)
            {
                throw new ArgumentNullException(nameof(timer));
            }
            this.timer = timer;
        }

        /// <summary>
        /// Returns the wrapped timer's lease instead of creating one for the adapter.
        /// </summary>
        public override object InitializeLifetimeService()
        {
           return timer.InitializeLifetimeService();
        }

        /// <summary>
        /// Returns the framework's success flag for rescheduling the timer.
        /// </summary>
        public bool Change(TimeSpan dueTime, TimeSpan period)
        {
            return timer.Change(dueTime, period);
        }

        public void Dispose()
        {
            timer.Dispose();
        }

        /// <summary>
        /// Timer.Dispose signals notifyObject once the timer has been disposed, so callers can wait
        /// until it is fully torn down.
        /// </summary>
        public bool DisposeHandle(WaitHandle notifyObject)
        {
            return timer.Dispose(notifyObject);
        }
    }
}
