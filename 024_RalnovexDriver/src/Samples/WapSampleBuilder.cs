/*
 * Assembles one WapSample through staged interfaces whose return types lead a caller from ForWatch
 * to On to the state stage. At the state stage the measurement setters may be chained in any
 * order, each returning the same stage, and Create ends the chain. WhenOperationallyDown or
 * WhenUnreachable moves instead to the final stage, which offers Create. Every step writes into
 * the single sample the builder owns, and Create hands back that instance rather than a copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ralnovex.Driver.Samples
{
    /// <summary>
    /// Builds a wireless access point's sample: clients, traffic and the utilisation of each radio
    /// band; or one that says the access point is down or unreachable.
    /// </summary>
    internal sealed class WapSampleBuilder : IWapBuilderWatchId, IWapBuilderDate, IWapBuilderState, IWapBuilderFinal
    {
        /// <summary>
        /// Starts as an up, primary, full-quality sample; WhenOperationallyDown changes only the
        /// interface state and leaves quality Full, while WhenUnreachable sets both.
        /// </summary>
        private readonly WapSample sample = new WapSample
        {
            SampleStatus = new SampleStatus { InterfaceState = InterfaceState.Up, Priority = SamplePriority.Primary, Quality = SampleQuality.Full }
        };

        IWapBuilderDate IWapBuilderWatchId.ForWatch(int id)
        {
            // Zero and negative ids are rejected: ForWatch(0) throws before anything is set.
            if (id < 1)
                throw new ArgumentOutOfRangeException(nameof(id), id, "watch ID is invalid");

            sample.WatchId = id;
            return this;
        }

        IWapBuilderState IWapBuilderDate.On(DateTime date)
        {
            sample.TimestampUtc = date;
            return this;
        }

        IWapBuilderFinal IWapBuilderState.WhenOperationallyDown()
        {
            sample.SampleStatus.InterfaceState = InterfaceState.OperationallyDown;
            return this;
        }

        IWapBuilderFinal IWapBuilderState.WhenUnreachable()
        {
            sample.SampleStatus.InterfaceState = InterfaceState.Unreachable;
            sample.SampleStatus.Quality = SampleQuality.Unreachable;
            return this;
        }

        /// <summary>
        /// Widens to int and reuses the int overload, so both set the same field.
        /// </summary>
        IWapBuilderState IWapBuilderState.WithClientCount(ushort clientCount) => ((IWapBuilderState)this).WithClientCount((int)clientCount);

        IWapBuilderState IWapBuilderState.WithClientCount(int clientCount)
        {
            sample.ClientCount = clientCount;
            return this;
        }

        /// <summary>
        /// Setting a band twice keeps the last value; any other value, WirelessBand.Unknown
        /// included, reaches the default branch and throws InvalidEnumArgumentException.
        /// </summary>
        IWapBuilderState IWapBuilderState.WithUtilization(WirelessBand band, double utilization)
        {
            switch (band)
            {
                case WirelessBand.Radio24GHz:
                    sample.Utilization24GHz = utilization;
                    break;
                case WirelessBand.Radio5GHz:
                    sample.Utilization5GHz = utilization;
                    break;
                case WirelessBand.Radio6GHz:
                    sample.Utilization6GHz = utilization;
                    break;
                default:
                    throw new InvalidEnumArgumentException(nameof(band), (int)band, typeof(WirelessBand));
            }

            return this;
        }

        /// <summary>
        /// Pairs go through the single-band overload in order, so an invalid band throws partway
        /// and leaves the earlier bands already set.
        /// </summary>
        IWapBuilderState IWapBuilderState.WithUtilization(IEnumerable<(WirelessBand band, double utilizationPercentage)> values)
        {
            foreach (var (band, utilization) in values)
            {
                ((IWapBuilderState)this).WithUtilization(band, utilization);
            }

            return this;
        }

        IWapBuilderState IWapBuilderState.WithBytesInOut(ulong bytesIn, ulong bytesOut)
        {
            sample.BytesIn = bytesIn;
            sample.BytesOut = bytesOut;
            return this;
        }

        /// <summary>
        /// Both Create methods return the same object, so a setter later called through a kept
        /// stage reference changes a sample already handed out.
        /// </summary>
        WapSample IWapBuilderState.Create() => sample;

        WapSample IWapBuilderFinal.Create() => sample;
    }
}
