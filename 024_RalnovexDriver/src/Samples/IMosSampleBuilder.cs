using System;

namespace Ralnovex.Driver.Samples
{
    /// <summary>
    /// Step order: watch id, then date, then the MOS values.
    /// </summary>
    public interface IMosBuilderWatchId
    {
        IMosBuilderDate ForWatch(int id);
    }

    public interface IMosBuilderDate
    {
        IMosBuilderState On(DateTime date);
    }

    /// <summary>
    /// This state has no Create; only WhenSampleCollected leads to a MOS sample, so that call must
    /// come last.
    /// </summary>
    public interface IMosBuilderState
    {
        /// <summary>
        /// Ends the chain with the values set so far.
        /// </summary>
        IMosBuilderFinal WhenSampleCollected();

        /// <summary>
        /// Specify jitter percentage of a sample.
        /// </summary>
        /// <param name="jitter">Jitter percentage.</param>
        /// <returns></returns>
        IMosBuilderState WithJitter(int jitter);

        /// <summary>
        /// Specify latency average, maximum, and minimum times of a sample.
        /// </summary>
        /// <param name="latencyAvg">Average latency time.</param>
        /// <param name="latencyMax">Maximum latency time.</param>
        /// <param name="latencyMin">Minimum latency time.</param>
        /// <returns></returns>
        IMosBuilderState WithLatency(int latencyAvg, int latencyMax, int latencyMin);

        /// <summary>
        /// Specify total packets sent and received.
        /// </summary>
        /// <param name="packetsSent">Total packets sent.</param>
        /// <param name="packetsReceived">Total packets received.</param>
        /// <returns></returns>
        IMosBuilderState WithPacketLossPercentage(int packetsSent, int packetsReceived);

        /// <summary>
        /// Specify MOS results of a sample.
        /// </summary>
        /// <param name="mos">Score value between 0.00 - 5.00.</param>
        /// <returns></returns>
        IMosBuilderState WithMos(decimal mos);

        /// <summary>
        /// Specify packet loss percentage of a sample.
        /// </summary>
        /// <param name="packetsLossPercentage">Packet loss percentage.</param>
        /// <returns></returns>
        IMosBuilderState WithPacketLossPercentage(int packetsLossPercentage);
    }

    /// <summary>
    /// Returned only by WhenSampleCollected.
    /// </summary>
    public interface IMosBuilderFinal
    {
        /// <summary>
        /// Completes the sample.
        /// </summary>
        /// <returns></returns>
        PerformanceMosSample Create();
    }
}
