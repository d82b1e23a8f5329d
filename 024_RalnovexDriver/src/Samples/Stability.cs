/*
 * Tracks how often each switch port changes state and keeps one tracker per device and port across
 * samples. StabilityMetricCache hands out the same StabilityMetric for the same pair of ids and
 * creates it on first use. Each Update then moves that metric's score up on a change and down on a
 * repeat.
 */
using System.Collections.Generic;

namespace Ralnovex.Driver.Samples
{
    public sealed class StabilityMetric
    {
        private PortState? lastState;
        private int value;

        /// <summary>
        /// The first call only records the state. After that, a change adds 1 and a repeat
        /// subtracts 1, clamped to 0–100. Example: Up, Down, Up, Up gives 0, 1, 2, 1.
        /// </summary>
        public void Update(PortState state)
        {
            if (!lastState.HasValue)
            {
                lastState = state;
            }
            else if (lastState.Value == state)
            {
                value--;
            }
            else
            {
                value++;
            }

            if (value < 0)
            {
                value = 0;
            }
            else if (value > 100)
            {
                value = 100;
            }

            lastState = state;
        }

        public byte Value
        {
            // The clamp in Update keeps this cast to byte lossless.
            get { return (byte) value; }
        }
    }

    /// <summary>
    /// A persistant store for stability metric objects.
    /// </summary>
    public sealed class StabilityMetricCache
    {
        private readonly Dictionary<string, Dictionary<string, StabilityMetric>> cache;

        public StabilityMetricCache()
        {
            cache = new Dictionary<string, Dictionary<string, StabilityMetric>>();
        }

        public StabilityMetric Get(string deviceId, string portId)
        {
            // A null or empty id of either kind throws ArgumentNullException.
            if (string.IsNullOrEmpty(deviceId))
            {
                throw new System.ArgumentNullException("Device");
            }

            if (string.IsNullOrEmpty(portId))
            {
                throw new System.ArgumentNullException(nameof(portId));
            }

            if (!cache.TryGetValue(deviceId, out Dictionary<string, StabilityMetric> deviceMetrics))
            {
                deviceMetrics = new Dictionary<string, StabilityMetric>();
                cache.Add(deviceId, deviceMetrics);
            }

            if (!deviceMetrics.TryGetValue(portId, out StabilityMetric stabilityMetric))
            {
                stabilityMetric = new StabilityMetric();
                deviceMetrics.Add(portId, stabilityMetric);
            }

            return stabilityMetric;
        }
    }
}
