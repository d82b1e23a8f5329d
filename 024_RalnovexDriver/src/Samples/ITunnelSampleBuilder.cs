/*
 * Fluent stages for building a tunnel sample as a LinkHealthSample: ForWatch, then On, then
 * optional byte counts, then a blip choice through Graph. The state stage has no Create, so a blip
 * must be chosen before the sample can be completed.
 */
using System;

namespace Ralnovex.Driver.Samples
{
    public interface ITunnelBuilderWatchId
    {
        ITunnelBuilderDate ForWatch(int id);
    }

    public interface ITunnelBuilderDate
    {
        ITunnelBuilderState On(DateTime date);
    }

    public interface ITunnelBuilderState
    {
        ITunnelBuilderGraph Graph { get; }

        ITunnelBuilderState WithBytesInOut(ulong bytesIn, ulong bytesOut);
    }

    public interface ITunnelBuilderGraph
    {
        /// <summary>
        /// Generates an explicit BlipColor value.
        /// </summary>
        /// <param name="color">The color of the blip.</param>
        /// <returns></returns>
        ITunnelBuilderFinal BlipColor(TunnelBlipColor color);

        ITunnelBuilderFinal MaroonBlip(bool partialSample = false);
        ITunnelBuilderFinal MustardBlip();
        ITunnelBuilderFinal NoBlip();
        ITunnelBuilderFinal RedBlip();
    }

    public interface ITunnelBuilderFinal
    {
        LinkHealthSample Create();
    }
}
