/*
 * Each step returns the same builder typed as the interface of the next stage, and every member is
 * an explicit interface implementation, so a caller goes ForWatch, On, any setters,
 * WhenSampleCollected and then Create in that order.
 */
using System;

namespace Ralnovex.Driver.Samples
{
    /// <summary>
    /// Builds a precision performance sample the way MosSampleBuilder builds a MOS sample; the
    /// float measurements are rounded to whole milliseconds and packets.
    /// </summary>
    internal sealed class PrecisionSampleBuilder : IPrecisionBuilderWatchId, IPrecisionBuilderDate, IPrecisionBuilderState, IPrecisionBuilderFinal
    {
        private DateTime sampleDate;
        private int watchId;
        private int jitter;
        private int latencyAvg;
        /// <summary>
        /// Null until the three-value WithLatency is called; Create then falls back to the average,
        /// so WithLatency(12.6f) yields 13 for the average, maximum and minimum alike.
        /// </summary>
        private int? latencyMax;
        private int? latencyMin;
        private int packetsSent;
        private int packetsReceived;

        PerformancePrecisionSample IPrecisionBuilderFinal.Create()
        {
            // The status is fixed here as up, primary and full.
            return new PerformancePrecisionSample
            {
                WatchId = watchId,
                TimestampUtc = sampleDate,
                Jitter = jitter,
                LatencyAvg = latencyAvg,
                LatencyMax = latencyMax ?? latencyAvg,
                LatencyMin = latencyMin ?? latencyAvg,
                PacketsSent = packetsSent,
                PacketsReceived = packetsReceived,
                SampleStatus = new SampleStatus
                {
                    InterfaceState = InterfaceState.Up,
                    Priority = SamplePriority.Primary,
                    Quality = SampleQuality.Full
                }
            };
        }

        IPrecisionBuilderDate IPrecisionBuilderWatchId.ForWatch(int id)
        {
            // Watch IDs start at 1; zero or a negative ID throws before anything is stored.
            if (id < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(id), id, "watch ID is invalid");
            }

            watchId = id;
            return this;
        }

        IPrecisionBuilderState IPrecisionBuilderDate.On(DateTime date)
        {
            sampleDate = date;
            return this;
        }

        /// <summary>
        /// Sets nothing; it only moves the builder on to the final stage.
        /// </summary>
        IPrecisionBuilderFinal IPrecisionBuilderState.WhenSampleCollected() => this;

        IPrecisionBuilderState IPrecisionBuilderState.WithJitter(float value)
        {
            // Math.Round rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
            jitter = (int)Math.Round(value);
            return this;
        }

        IPrecisionBuilderState IPrecisionBuilderState.WithLatency(float average)
        {
            latencyAvg = (int)Math.Round(average);
            return this;
        }

        IPrecisionBuilderState IPrecisionBuilderState.WithLatency(float average, float maximum, float minimum)
        {
            latencyAvg = (int)Math.Round(average);
            latencyMax = (int)Math.Round(maximum);
            latencyMin = (int)Math.Round(minimum);
            return this;
        }

        IPrecisionBuilderState IPrecisionBuilderState.WithPacketLossPercentage(int sent, int received)
        {
            // Despite the name, this overload stores raw packet counts just as given.
            packetsSent = sent;
            packetsReceived = received;
            return this;
        }

        /// <summary>
        /// The percentage is scaled onto 1000 packets: 5 gives 1000 sent and 950 received.
        /// </summary>
        IPrecisionBuilderState IPrecisionBuilderState.WithPacketLossPercentage(int lossPercentage) =>
            ((IPrecisionBuilderState)this).WithPacketLossPercentage((float)lossPercentage);

        IPrecisionBuilderState IPrecisionBuilderState.WithPacketLossPercentage(float lossPercentage)
        {
            packetsSent = 1000;
            // 2.34 gives 23.4, rounded to 23, so 977 packets received; the value is not clamped,
            // so 120 gives -200.
            packetsReceived = 1000 - (int)Math.Round(lossPercentage * 10);
            return this;
        }
    }
}
