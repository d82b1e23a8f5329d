/*
 * Builds a tunnel-type LinkHealthSample through a staged fluent chain: watch ID, then date, then
 * optional byte totals, then a graph blip choice, then Create. Each step stores its input in the
 * shared fields and returns this instance typed as the next stage's interface, so the call order
 * is enforced at compile time. The blip choice sets the interface state and sample quality as a
 * pair, and Create copies all stored values into a new sample.
 */
using System;
using System.ComponentModel;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Samples
{
    // BUILDERS

    sealed class TunnelSampleBuilder
        : ITunnelBuilderWatchId, ITunnelBuilderDate, ITunnelBuilderState, ITunnelBuilderGraph, ITunnelBuilderFinal
    {
        /// <summary>
        /// Set only by the blip methods, always together with quality.
        /// </summary>
        InterfaceState interfaceState;

        SampleQuality quality;

        DateTime sampleDate;

        /// <summary>
        /// Stays zero when WithBytesInOut is never called.
        /// </summary>
        ulong bytesInTotal;
        ulong bytesOutTotal;

        int watchId;

        /// <summary>
        /// Config-change, reset and queue values are fixed at zero or false and priority is always
        /// Primary; only the fields gathered by earlier steps vary.
        /// </summary>
        [JetBrains.Annotations.NotNull] LinkHealthSample ITunnelBuilderFinal.Create() =>
            new LinkHealthSample(WatchType.Tunnel)
            {
                LastConfigChange = 0,
                QueueLength = 0,
                TimestampUtc = sampleDate,
                WatchId = watchId,
                BytesIn = bytesInTotal,
                BytesOut = bytesOutTotal,
                SampleStatus = new SampleStatus()
                {
                    ConfigChange = false,
                    InterfaceState = interfaceState,
                    LinkReset = false,
                    Priority = SamplePriority.Primary,
                    SystemReset = false,
                    Quality = quality
                }
            };

        [JetBrains.Annotations.NotNull] ITunnelBuilderState ITunnelBuilderDate.On(DateTime date)
        {
            sampleDate = date;
            return this;
        }

        [JetBrains.Annotations.NotNull] ITunnelBuilderDate ITunnelBuilderWatchId.ForWatch(int id)
        {
            // Zero and negative IDs are rejected, for example ForWatch(0) throws before anything
            // is stored.
            if (id < 1)
                throw new ArgumentOutOfRangeException(nameof(id), id, "watch ID is invalid");

            watchId = id;
            return this;
        }

        /// <summary>
        /// Returns the same instance, so moving to the graph stage changes only which methods are
        /// available.
        /// </summary>
        [JetBrains.Annotations.NotNull] ITunnelBuilderGraph ITunnelBuilderState.Graph => this;

        /// <summary>
        /// Maroon maps to the full-sample variant, so a partial maroon sample is reachable only
        /// through ITunnelBuilderGraph.MaroonBlip(true).
        /// </summary>
        [JetBrains.Annotations.NotNull] public ITunnelBuilderFinal BlipColor(TunnelBlipColor color)
        {
            switch (color)
            {
                case TunnelBlipColor.None:
                    return ((ITunnelBuilderGraph) this).NoBlip();
                case TunnelBlipColor.Maroon:
                    return ((ITunnelBuilderGraph) this).MaroonBlip(false);
                case TunnelBlipColor.Red:
                    return ((ITunnelBuilderGraph) this).RedBlip();
                case TunnelBlipColor.Mustard:
                    return ((ITunnelBuilderGraph) this).MustardBlip();
                default:
                    // Reached by values outside the four named colors, such as an int cast to
                    // TunnelBlipColor.
                    throw new InvalidEnumArgumentException(nameof(color), (int) color, typeof(TunnelBlipColor));
            }
        }

        [JetBrains.Annotations.NotNull] ITunnelBuilderFinal ITunnelBuilderGraph.MaroonBlip(bool partialSample)
        {
            // A partial maroon sample reports the link as Up with Partial quality, while a full
            // one reports AdministrativelyDown with Full quality.
            if (partialSample)
            {
                interfaceState = InterfaceState.Up;
                quality = SampleQuality.Partial;
            }
            else
            {
                interfaceState = InterfaceState.AdministrativelyDown;
                quality = SampleQuality.Full;
            }

            return this;
        }

        [JetBrains.Annotations.NotNull] ITunnelBuilderFinal ITunnelBuilderGraph.MustardBlip()
        {
            interfaceState = InterfaceState.Unreachable;
            quality = SampleQuality.Unreachable;
            return this;
        }

        [JetBrains.Annotations.NotNull] ITunnelBuilderFinal ITunnelBuilderGraph.NoBlip()
        {
            interfaceState = InterfaceState.Up;
            quality = SampleQuality.Full;
            return this;
        }

        [JetBrains.Annotations.NotNull] ITunnelBuilderFinal ITunnelBuilderGraph.RedBlip()
        {
            interfaceState = InterfaceState.OperationallyDown;
            quality = SampleQuality.Full;
            return this;
        }

        /// <summary>
        /// Returns the state stage, so it can be called again; a later call overwrites the totals
        /// rather than adding to them.
        /// </summary>
        [JetBrains.Annotations.NotNull] ITunnelBuilderState ITunnelBuilderState.WithBytesInOut(ulong bytesIn, ulong bytesOut)
        {
            bytesInTotal = bytesIn;
            bytesOutTotal = bytesOut;
            return this;
        }
    }
}
