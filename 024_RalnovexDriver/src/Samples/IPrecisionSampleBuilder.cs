using System;

namespace Ralnovex.Driver.Samples
{
    /// <summary>
    /// Step order: watch id, then date, then the precision values.
    /// </summary>
    public interface IPrecisionBuilderWatchId
    {
        IPrecisionBuilderDate ForWatch(int id);
    }

    public interface IPrecisionBuilderDate
    {
        IPrecisionBuilderState On(DateTime date);
    }

    /// <summary>
    /// Float variant of the MOS builder; as there, this state has no Create, so WhenSampleCollected
    /// must be called last.
    /// </summary>
    public interface IPrecisionBuilderState
    {
        /// <summary>
        /// Ends the chain with the values set so far.
        /// </summary>
        IPrecisionBuilderFinal WhenSampleCollected();

        /// <summary>
        /// Specify jitter percentage of a sample.
        /// </summary>
        /// <param name="jitter">Jitter percentage.</param>
        /// <returns></returns>
        IPrecisionBuilderState WithJitter(float jitter);

        /// <summary>
        /// Specify latency average time of a sample.
        /// </summary>
        /// <param name="latencyAvg">Average latency time.</param>
        /// <returns></returns>
        IPrecisionBuilderState WithLatency(float latencyAvg);

        /// <summary>
        /// Specify latency average, maximum, and minimum times of a sample.
        /// </summary>
        /// <param name="latencyAvg">Average latency time.</param>
        /// <param name="latencyMax">Maximum latency time.</param>
        /// <param name="latencyMin">Minimum latency time.</param>
        /// <returns></returns>
        IPrecisionBuilderState WithLatency(float latencyAvg, float latencyMax, float latencyMin);

        /// <summary>
        /// Specify total packets sent and received.
        /// </summary>
        /// <param name="packetsSent">Total packets sent.</param>
        /// <param name="packetsReceived">Total packets received.</param>
        /// <returns></returns>
        IPrecisionBuilderState WithPacketLossPercentage(int packetsSent, int packetsReceived);

        /// <summary>
        /// Specify packet loss percentage of a sample.
        /// </summary>
        /// <param name="packetsLossPercentage">Packet loss percentage.</param>
        /// <returns></returns>
        IPrecisionBuilderState WithPacketLossPercentage(int packetsLossPercentage);

        /// <summary>
        /// Specify packet loss percentage of a sample.
        /// </summary>
        /// <param name="packetsLossPercentage">Packet loss percentage.</param>
        /// <returns></returns>
        IPrecisionBuilderState WithPacketLossPercentage(float packetsLossPercentage);
    }

    /// <summary>
    /// Returned only by WhenSampleCollected.
    /// </summary>
    public interface IPrecisionBuilderFinal
    {
        /// <summary>
        /// Completes the sample.
        /// </summary>
        /// <returns></returns>
        PerformancePrecisionSample Create();
    }
}
