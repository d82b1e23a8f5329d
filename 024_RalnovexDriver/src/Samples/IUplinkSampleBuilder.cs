/*
 * Fluent stages for building an uplink sample, also a LinkHealthSample: ForWatch, then On, then
 * any byte, utilization, CPU and error settings, and a blip choice through Graph before Create.
 * WithNoPreviousData skips the blip choice and goes straight to the final stage.
 */
using System;

namespace Ralnovex.Driver.Samples
{
    public interface IUplinkBuilderWatchId
    {
        IUplinkBuilderDate ForWatch(int id);
    }

    public interface IUplinkBuilderDate
    {
        IUplinkBuilderState On(DateTime date);
    }

    public interface IUplinkBuilderState
    {
        IUplinkBuilderGraph Graph { get; }

        IUplinkBuilderState WhenDeviceBackOnline();
        IUplinkBuilderFinal WithNoPreviousData();

        IUplinkBuilderState WithBytesInOut(ulong incoming, ulong outgoing);
        IUplinkBuilderState WithUtilizationInOut(float utilizationIn, float utilizationOut);
        IUplinkBuilderState WithCpuPercentage(int cpuUtilization);
        IUplinkBuilderState WithErrorsIn(int errorsIn);
        /// <summary>
        /// Takes the raw byte count, the sampling interval and the link bandwidth in bits per
        /// second, rather than the ready utilization figures that WithUtilizationInOut accepts.
        /// </summary>
        IUplinkBuilderState WithUtilizationIn(ulong incomingBytes, TimeSpan interval, long bandwidthBitsPerSecond);
        IUplinkBuilderState WithUtilizationOut(ulong outGoingBytes, TimeSpan interval, long bandwidthBitsPerSecond);
    }

    public interface IUplinkBuilderGraph
    {
        /// <summary>
        /// Generates an explicit BlipColor value.
        /// </summary>
        /// <param name="color">The color of the blip.</param>
        /// <returns></returns>
        IUplinkBuilderFinal BlipColor(UplinkBlipColor color);

        IUplinkBuilderFinal BlueBlip();
        IUplinkBuilderFinal MaroonBlip();
        IUplinkBuilderFinal MustardBlip();
        IUplinkBuilderFinal NoBlip();
        IUplinkBuilderFinal RedBlip();
    }

    public interface IUplinkBuilderFinal
    {
        LinkHealthSample Create();
    }
}
