/*
 * Builds a LinkHealthSample marked LinkHealthAdsl through staged interfaces: ForWatch, then On,
 * then any traffic, utilisation, CPU, error and reset setters. The sample then goes to the final
 * stage through WithNoPreviousData or through one blip choice, which sets the interface state and
 * quality, and Create copies every field into the sample. Utilisation can be given directly as
 * percentages or worked out from a byte count, an interval and a bandwidth.
 */
using System;
using System.ComponentModel;

namespace Ralnovex.Driver.Samples
{
    /// <summary>
    /// Builds an uplink's link health sample: traffic, utilisation, CPU and errors, then the graph
    /// colour that gives its state (as TunnelSampleBuilder does for tunnels).
    /// </summary>
    internal sealed class UplinkSampleBuilder : IUplinkBuilderWatchId, IUplinkBuilderDate, IUplinkBuilderState, IUplinkBuilderGraph, IUplinkBuilderFinal
    {
        /// <summary>
        /// A percentage: 300 means three times the bandwidth.
        /// </summary>
        private const float maxUtilization = 300;
        private DateTime sampleDate;
        private int watchId;
        /// <summary>
        /// Both stay at their enum defaults until a blip or WithNoPreviousData sets them; Create
        /// does not check them.
        /// </summary>
        private InterfaceState interfaceState;
        private SampleQuality quality;
        /// <summary>
        /// Only ever set to true; a new builder is needed for a sample without a reset.
        /// </summary>
        private bool systemReset;
        private ulong bytesIn;
        private ulong bytesOut;
        private float utilisationIn;
        private float utilisationOut;
        private float cpuUtilisation;
        private int errorsInPpm;

        LinkHealthSample IUplinkBuilderFinal.Create() =>
            new LinkHealthSample(WatchType.LinkHealthAdsl)
            {
                WatchId = watchId,
                TimestampUtc = sampleDate,
                BytesIn = bytesIn,
                BytesOut = bytesOut,
                UtilisationIn = utilisationIn,
                UtilisationOut = utilisationOut,
                CpuUtilisation = cpuUtilisation,
                ErrorsInPpm = errorsInPpm,
                SampleStatus = new SampleStatus
                {
                    InterfaceState = interfaceState,
                    Priority = SamplePriority.Primary,
                    Quality = quality,
                    SystemReset = systemReset
                }
            };

        IUplinkBuilderDate IUplinkBuilderWatchId.ForWatch(int id)
        {
            if (id < 1)
                throw new ArgumentOutOfRangeException(nameof(id), id, "watch ID is invalid");

            watchId = id;
            return this;
        }

        IUplinkBuilderState IUplinkBuilderDate.On(DateTime date)
        {
            sampleDate = date;
            return this;
        }

        /// <summary>
        /// Returns the same builder; choosing a blip is the step that sets the state.
        /// </summary>
        IUplinkBuilderGraph IUplinkBuilderState.Graph => this;

        /// <summary>
        /// The device restarted since the last sample, so its counters started again.
        /// </summary>
        IUplinkBuilderState IUplinkBuilderState.WhenDeviceBackOnline()
        {
            systemReset = true;
            return this;
        }

        /// <summary>
        /// The link is up, but with no earlier counters there is nothing to measure against.
        /// </summary>
        IUplinkBuilderFinal IUplinkBuilderState.WithNoPreviousData()
        {
            // The same state and quality as BlueBlip, reached directly without choosing a graph
            // colour.
            interfaceState = InterfaceState.Up;
            quality = SampleQuality.Partial;
            return this;
        }

        IUplinkBuilderState IUplinkBuilderState.WithBytesInOut(ulong incoming, ulong outgoing)
        {
            bytesIn = incoming;
            bytesOut = outgoing;
            return this;
        }

        IUplinkBuilderState IUplinkBuilderState.WithUtilizationInOut(float utilizationIn, float utilizationOut)
        {
            utilisationIn = utilizationIn;
            utilisationOut = utilizationOut;
            return this;
        }

        IUplinkBuilderState IUplinkBuilderState.WithCpuPercentage(int cpuUtilization)
        {
            // The whole percentage is widened to float as it stands.
            cpuUtilisation = cpuUtilization;
            return this;
        }

        IUplinkBuilderState IUplinkBuilderState.WithErrorsIn(int errorsIn)
        {
            // Stored unchanged as ErrorsInPpm.
            errorsInPpm = errorsIn;
            return this;
        }

        IUplinkBuilderState IUplinkBuilderState.WithUtilizationIn(ulong incomingBytes, TimeSpan interval, long bandwidthBitsPerSecond)
        {
            // Sets only the inbound figure, so it can be mixed with WithUtilizationInOut, and the
            // last call wins.
            utilisationIn = Utilization(incomingBytes, interval, bandwidthBitsPerSecond);
            return this;
        }

        IUplinkBuilderState IUplinkBuilderState.WithUtilizationOut(ulong outGoingBytes, TimeSpan interval, long bandwidthBitsPerSecond)
        {
            utilisationOut = Utilization(outGoingBytes, interval, bandwidthBitsPerSecond);
            return this;
        }

        /// <summary>
        /// Bytes over the interval as a percentage of the bandwidth, capped at 300% as SampleData
        /// caps it.
        /// </summary>
        private static float Utilization(ulong bytes, TimeSpan interval, long bandwidthBitsPerSecond)
        {
            // A zero or negative bandwidth or interval gives 0 rather than dividing by zero.
            if (bandwidthBitsPerSecond <= 0 || interval <= TimeSpan.Zero)
                return 0;

            // Computed in double: 7,500,000 bytes over 60 s is 1,000,000 bit/s, which on a
            // 10,000,000 bit/s link gives 10%.
            var percentage = (float)(bytes * 8d / interval.TotalSeconds / bandwidthBitsPerSecond * 100);
            return Math.Min(percentage, maxUtilization);
        }

        /// <summary>
        /// Public on the class rather than on a stage interface; it maps each colour onto the
        /// matching graph method, and any value outside the enum throws.
        /// </summary>
        public IUplinkBuilderFinal BlipColor(UplinkBlipColor color)
        {
            var graph = (IUplinkBuilderGraph)this;
            switch (color)
            {
                case UplinkBlipColor.None:
                    return graph.NoBlip();
                case UplinkBlipColor.Blue:
                    return graph.BlueBlip();
                case UplinkBlipColor.Maroon:
                    return graph.MaroonBlip();
                case UplinkBlipColor.Red:
                    return graph.RedBlip();
                case UplinkBlipColor.Mustard:
                    return graph.MustardBlip();
                default:
                    throw new InvalidEnumArgumentException(nameof(color), (int)color, typeof(UplinkBlipColor));
            }
        }

        /// <summary>
        /// Up, but the sample is partial.
        /// </summary>
        IUplinkBuilderFinal IUplinkBuilderGraph.BlueBlip() => State(InterfaceState.Up, SampleQuality.Partial);

        /// <summary>
        /// Administratively down with a full sample, where the red blip is operationally down.
        /// </summary>
        IUplinkBuilderFinal IUplinkBuilderGraph.MaroonBlip() => State(InterfaceState.AdministrativelyDown, SampleQuality.Full);

        /// <summary>
        /// The only blip that marks the sample quality itself as unreachable.
        /// </summary>
        IUplinkBuilderFinal IUplinkBuilderGraph.MustardBlip() => State(InterfaceState.Unreachable, SampleQuality.Unreachable);

        IUplinkBuilderFinal IUplinkBuilderGraph.NoBlip() => State(InterfaceState.Up, SampleQuality.Full);

        IUplinkBuilderFinal IUplinkBuilderGraph.RedBlip() => State(InterfaceState.OperationallyDown, SampleQuality.Full);

        /// <summary>
        /// Sets the state and quality together and moves the builder on to the final stage.
        /// </summary>
        private IUplinkBuilderFinal State(InterfaceState state, SampleQuality sampleQuality)
        {
            interfaceState = state;
            quality = sampleQuality;
            return this;
        }
    }
}
