using System.Collections.Generic;
using System;

namespace Ralnovex.Driver.Samples
{
    /// <summary>
    /// Step order: watch id, then date, then per-band values.
    /// </summary>
    public interface IWapBuilderWatchId
    {
        IWapBuilderDate ForWatch(int id);
    }

    public interface IWapBuilderDate
    {
        IWapBuilderState On(DateTime date);
    }

    public interface IWapBuilderState
    {
        IWapBuilderFinal WhenOperationallyDown();

        /// <summary>
        /// Sets the client count for the corresponding band in the set for the builder.
        /// </summary>
        /// <param name="clientCount">The client count for the sample.</param>
        IWapBuilderState WithClientCount(ushort clientCount);

        /// <summary>
        /// Sets the client count for the corresponding band in the set for the builder.
        /// </summary>
        /// <param name="clientCount">The client count for the sample.</param>
        IWapBuilderState WithClientCount(int clientCount);

        /// <summary>
        /// Generates an unreachable device full sample.
        /// </summary>
        IWapBuilderFinal WhenUnreachable();

        /// <summary>
        /// Sets the utilization for the corresponding band in the set for the builder.
        /// </summary>
        /// <param name="band">The wireless band to set utilization for.</param>
        /// <param name="utilization">The utilization value for the corresponding band.</param>
        IWapBuilderState WithUtilization(WirelessBand band, double utilization);
        /// <summary>
        /// Sets utilization for several bands in one call.
        /// </summary>
        IWapBuilderState WithUtilization(IEnumerable<(WirelessBand band, double utilizationPercentage)> values);

        /// <summary>
        /// Sets the bytes-in and bytes-out for the corresponding band in the set of the builder.
        /// </summary>
        /// <param name="bytesIn"></param>
        /// <param name="bytesOut"></param>
        IWapBuilderState WithBytesInOut(ulong bytesIn, ulong bytesOut);

        /// <summary>
        /// Builds the sample from the values set so far.
        /// </summary>
        WapSample Create();
    }

    /// <summary>
    /// Returned by WhenOperationallyDown and WhenUnreachable.
    /// </summary>
    public interface IWapBuilderFinal
    {
        WapSample Create();
    }
}
