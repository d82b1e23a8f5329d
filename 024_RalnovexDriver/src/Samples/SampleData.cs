/*
 * Turns a pair of readings from a device, Last and Current, into per-interval figures. Every
 * calculation reads one field from both readings through the caller's accessor and passes it
 * through a Delta overload, which also handles a counter that went backwards. PartsPerMillion,
 * Traffic and Utilization then scale that difference into a ratio, a byte count or a percentage of
 * bandwidth. Last and Current are set at construction and cannot be reassigned, so one instance
 * can be queried for many counters.
 */
using System;
using Ralnovex.Driver.Network;
namespace Ralnovex.Driver.Samples
{
    // A sample is a collection of data that was sampled from a device. 
    public class SampleData<T>
    {
        // The number of bits in one byte.
        private const double bitsPerByte = 8;

        // The maximum utilization (avoid divide by zero errors)
        public const float maxUtilization = 300;

        public SampleData(T last, T current)
        {
            Last = last;
            Current = current;
        }

        public float MaxUtilization { get { return maxUtilization; }}

        public T Current { get; }

        public T Last { get; }

        // Calculates the absolute difference between two int values, taking into consideration that one or
        // both of the values may overflow the int field; i.e something like this:
        // lastValue = int.maxValue
        // currentValue = 100
        // delta = int.maxValue - lastValue + currentValue = 100
        public int Delta(Func<T, int> accessor, bool reset = false)
        {
            // With reset set, the current reading is returned as is, as if the counter restarted
            // from zero. Otherwise a current value below the last one is taken as a wrap past the
            // type's maximum.
            var lastValue = accessor(Last);
            var currentValue = accessor(Current);
            if (reset)
            {
                return currentValue;
            }

            if (currentValue >= lastValue)
            {
                var deltaCurrent = currentValue - lastValue;
                return deltaCurrent;
            }

            var deltaValue = int.MaxValue - lastValue + currentValue;
            return deltaValue;
        }

        /// <summary>
        /// Follows the same three-way rule as the int overload. The wrap branch runs only when
        /// current is below last, so uint.MaxValue - last + current stays below uint.MaxValue.
        /// </summary>
        public uint Delta(Func<T, uint> accessor, bool reset = false)
        {
            var lastValue = accessor(Last);
            var currentValue = accessor(Current);
            if (reset)
            {
                return currentValue;
            }

            if (currentValue >= lastValue)
            {
                var deltaCurrent = currentValue - lastValue;
                return deltaCurrent;
            }

            var deltaValue = uint.MaxValue - lastValue + currentValue;
            return deltaValue;
        }

        /// <summary>
        /// PartsPerMillion, Traffic and the first Utilization overload all go through this long
        /// overload.
        /// </summary>
        public long Delta(Func<T, long> accessor, bool reset = false)
        {
            var lastValue = accessor(Last);
            var currentValue = accessor(Current);
            if (reset)
            {
                return currentValue;
            }

            if (currentValue >= lastValue)
            {
                var deltaCurrent = currentValue - lastValue;
                return deltaCurrent;
            }

            var deltaValue = long.MaxValue - lastValue + currentValue;
            return deltaValue;
        }

        /// <summary>
        /// The caller sets the wrap point, for a counter narrower than long. Example: maxValue
        /// 4294967295, last 4294967000 and current 200 give 295 + 200 = 495.
        /// </summary>
        public long Delta(Func<T, long> accessor, bool reset, long maxValue)
        {
            var lastValue = accessor(Last);
            var currentValue = accessor(Current);
            if (reset)
            {
                return currentValue;
            }

            if (currentValue >= lastValue)
            {
                var deltaCurrent = currentValue - lastValue;
                return deltaCurrent;
            }

            var deltaValue = maxValue - lastValue + currentValue;
            return deltaValue;
        }

        public ulong Delta(Func<T, ulong> accessor, bool reset = false)
        {
            var lastValue = accessor(Last);
            var currentValue = accessor(Current);
            if (reset)
            {
                return currentValue;
            }

            if (currentValue >= lastValue)
            {
                var deltaCurrent = currentValue - lastValue;
                return deltaCurrent;
            }

            var deltaValue = ulong.MaxValue - lastValue + currentValue;
            return deltaValue;
        }

        /// <summary>
        /// Divides one counter's delta by the other's, scaled to one million, using integer
        /// division. Example: 5 errors over 2,000,000 packets gives 5 * 1000000 / 2000000 = 2. A
        /// zero divisor delta returns 0 instead of dividing.
        /// </summary>
        public int PartsPerMillion(Func<T, long> dividend, Func<T, long> divisor, bool reset = false)
        {
            var dividendDelta = Delta(dividend, reset);
            var divisorDelta = Delta(divisor, reset);

            if (divisorDelta == 0)
            {
                return 0;
            }

            const int millionParts = 1000000;
            var ppm = dividendDelta * millionParts / divisorDelta;
            return (int) ppm;
        }

        /// <summary>
        /// Determines traffic in bytes accross an interface during a sample interval.
        /// </summary>
        /// <param name="accessor">A function that returns a counter whose value will be used to determine the 
        /// traffic between samples.</param>
        /// <param name="interval">The time between samples</param>
        /// <param name="ifSpeed">The bandwidth in bits per second.</param>
        public long Traffic(Func<T, long> accessor, TimeSpan interval, long ifSpeed)
        {
            var previous = accessor(Last);
            var current = accessor(Current);
            // This is the most the link could carry in the interval. Example: 1,000,000 bps over
            // 60 s gives 1000000 * 60 / 8 = 7,500,000 bytes, so any delta above 22,500,000 is
            // returned as 0.
            var max = ifSpeed * interval.TotalSeconds / bitsPerByte;
            var maximumValueAllowed = 3*max;
            // A backward step counts as a reset, so Delta's wrap branch is never used here and the
            // current reading itself becomes the delta.
            var reset = previous > current;
            var delta = Delta(accessor, reset);
            return delta > maximumValueAllowed ? 0 : delta;
        }

        /// <summary>
        /// Converts the byte delta to bits per second as a percentage of bandwidth, capped at
        /// maxUtilization. Example: 7,500,000 bytes in 60 s is 1,000,000 bps, which on a 1,000,000
        /// bps link is 100. Zero bandwidth or a non-positive delta gives 0.
        /// </summary>
        public float Utilization(Func<T, long> accessor, TimeSpan interval, long bandwidthBitsPerSecond, bool reset = false)
        {
            var delta = Delta(accessor, reset);
            var bits = (delta * 8d) / interval.TotalSeconds;
            var percentage = bandwidthBitsPerSecond > 0 && delta > 0 ? (float)(bits / bandwidthBitsPerSecond * 100) : 0;
            percentage = percentage > maxUtilization ? maxUtilization : percentage;
            return percentage;
        }

        /// <summary>
        /// Same calculation, but the wrap is measured against the caller's maxValue through the
        /// four-argument Delta.
        /// </summary>
        public float Utilization(Func<T, long> accessor, TimeSpan interval, long bandwidthBitsPerSecond, bool reset, long maxValue)
        {
            var delta = Delta(accessor, reset, maxValue);
            var bits = (delta * 8d) / interval.TotalSeconds;
            var percentage = bandwidthBitsPerSecond > 0 && delta > 0 ? (float)(bits / bandwidthBitsPerSecond * 100) : 0;
            percentage = percentage > maxUtilization ? maxUtilization : percentage;
            return percentage;
        }
    }
}
