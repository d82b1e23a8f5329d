/*
 * Waits until the next interval boundary at or after a given time and returns that boundary, so
 * polls fall on multiples of the interval counted from DateTime tick zero.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Framework.Modules
{
    public class SamplePoller : ISamplePoller
    {
        static readonly log4net.ILog log = log4net.LogManager.GetLogger("SamplePoller");

        public async Task<DateTime> DelayAsync(DateTime dateTime, TimeSpan interval, CancellationToken cancellationToken)
        {
            DateTime testTime = CalculateNextTestTime(dateTime, interval);
            TimeSpan delay = testTime - DateTime.UtcNow;
            // If the boundary is now or already past, the method returns it at once without
            // waiting. A cancel during the wait throws TaskCanceledException from Task.Delay.
            if (delay > TimeSpan.Zero)
            {
                log.DebugFormat("Next poll is at {0}. Waiting {1}", testTime, delay);
                await Task.Delay(delay, cancellationToken);
            }
            return testTime;
        }

        static DateTime CalculateNextTestTime(DateTime time, TimeSpan interval)
        {
            // Rounds up to the next multiple of interval. For 10:07 with 5 minutes the remainder
            // is 2, (5 - 2) % 5 = 3 minutes, giving 10:10. At exactly 10:05 the outer modulo
            // yields 0 and the time is returned unchanged. A zero interval throws
            // DivideByZeroException.
            long intervalTicksRemaining = (interval.Ticks - (time.Ticks % interval.Ticks)) % interval.Ticks;
            return new DateTime(time.Ticks + intervalTicksRemaining);
        }
    }
}
