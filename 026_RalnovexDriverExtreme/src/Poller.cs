/*
 * Turns each poll of a controller into access point samples. OnPollAsync keeps the controller's
 * WirelessAccessPoint watches and logs in if the API is not yet authenticated. For each watch it
 * then asks for the WiFi interface stats of the sample interval and maps them through
 * SampleBuilder. Failures become samples instead of errors: a refused login, a missed or timed-out
 * poll, or a failed call gives unreachable samples, and an empty answer gives an operationally
 * down one. The API's login state carries over between polls and is ended by logout when the
 * poller stops.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.Extreme.Api;
using Ralnovex.Driver.Samples;

namespace Ralnovex.Driver.Extreme
{
    /// <summary>
    /// Polls the account: for each access point watch (its API id is the device id), the WiFi
    /// interface statistics of the sample's interval give the access point's clients, traffic and
    /// radio utilisation.
    /// </summary>
    internal sealed class Poller : Poller<Controller>
    {
        private readonly IExtremeApi api;

        public Poller(IExtremeApi api, string name, int maxTasks, BlockingCollection<PollItem<Controller>> queue)
            : base(name, maxTasks, queue)
        {
            this.api = api ?? throw new ArgumentNullException(nameof(api));
        }

        protected override async Task OnPollAsync(PollItem<Controller> item, CancellationToken cancellationToken)
        {
            var watches = item.Target.Watches.OfType(WatchType.WirelessAccessPoint).ToList();
            // A controller with no access point watches causes no API call and emits nothing.
            if (watches.Count == 0)
            {
                return;
            }

            // Login is tried only while IsAuthenticated is false; a refused login marks every
            // access point watch unreachable in one batch.
            if (!api.IsAuthenticated && !await api.LoginAsync(item.Target, cancellationToken))
            {
                log.WarnFormat("Could not log in to '{0}'", item.Target.Name);
                OnSamplesCollected(watches.Select(watch => (Sample)SampleBuilder.ForWap(item.SampleDate, watch.Id).WhenUnreachable().Create()));
                return;
            }

            foreach (var watch in watches)
            {
                // Watches are polled one after another, and each sample is emitted as soon as it
                // is made.
                OnSamplesCollected(new Sample[] { await PollAccessPointAsync(item, watch, cancellationToken) });
            }
        }

        private async Task<Sample> PollAccessPointAsync(PollItem<Controller> item, Watch watch, CancellationToken cancellationToken)
        {
            try
            {
                // ApiId must parse as a long device id; a non-numeric id throws FormatException,
                // which the general catch turns into an unreachable sample. The range runs from
                // SampleDate to SampleDate plus Interval.
                var radios = await api.GetDeviceWiFiInterfaceStatsAsync(long.Parse(watch.ApiId), item.SampleDate, item.SampleDate + item.Interval, cancellationToken);
                // A null answer or no radios counts as operationally down, not unreachable.
                if (radios == null || radios.Count == 0)
                {
                    return SampleBuilder.ForWap(item.SampleDate, watch.Id).WhenOperationallyDown().Create();
                }

                // Client count is the sum over radios: 12 on 2.4GHz and 30 on 5GHz give 42.
                var builder = SampleBuilder.ForWap(item.SampleDate, watch.Id).WithClientCount(radios.Sum(radio => radio.ClientCount));
                if (item.Target.IncludeInterfaceStatistics)
                {
                    // Enumerable.Sum has no ulong overload, so the byte totals are added as
                    // decimal and cast back. Radios whose band maps to Unknown are filtered out
                    // first, because WithUtilization throws for that band. When two radios share a
                    // band, the later one's utilisation is kept.
                    builder = builder
                        .WithBytesInOut((ulong)radios.Sum(radio => (decimal)radio.RxBytes), (ulong)radios.Sum(radio => (decimal)radio.TxBytes))
                        .WithUtilization(radios.Select(radio => (ToBand(radio.RadioBand), radio.ChannelUtilization)).Where(radio => radio.Item1 != WirelessBand.Unknown));
                }

                return builder.Create();
            }
            catch (OperationCanceledException) when (!item.IsTimedOut)
            {
                // Cancellation propagates unless the poll item has timed out; a cancellation
                // caused by the timeout falls to the next catch and gives an unreachable sample.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is logged with its message only, and the watch still gets a
                // sample.
                log.WarnFormat("Could not poll access point {0} of '{1}': {2}", watch.ApiId, item.Target.Name, ex.Message);
                return SampleBuilder.ForWap(item.SampleDate, watch.Id).WhenUnreachable().Create();
            }
        }

        private static WirelessBand ToBand(string band)
        {
            // Spaces are removed and case is ignored, so "2.4 GHz" and "2.4ghz" both map to
            // Radio24GHz; null and any other text map to Unknown.
            switch (band?.Replace(" ", string.Empty).ToUpperInvariant())
            {
                case "2.4GHZ":
                    return WirelessBand.Radio24GHz;
                case "5GHZ":
                    return WirelessBand.Radio5GHz;
                case "6GHZ":
                    return WirelessBand.Radio6GHz;
                default:
                    return WirelessBand.Unknown;
            }
        }

        /// <summary>
        /// A missed or timed-out poll reports every access point watch unreachable without calling
        /// the API.
        /// </summary>
        protected override Task OnPollMissedAsync(PollItem<Controller> item, CancellationToken cancellationToken) => Unreachable(item);

        protected override Task OnPollTimeoutAsync(PollItem<Controller> item, CancellationToken cancellationToken) => Unreachable(item);

        /// <summary>
        /// Ends the API session once the poller has stopped.
        /// </summary>
        protected override async Task OnPollerStoppedAsync()
        {
            await api.LogoutAsync();
        }

        private Task Unreachable(PollItem<Controller> item)
        {
            OnSamplesCollected(item.Target.Watches.OfType(WatchType.WirelessAccessPoint).Select(watch => (Sample)SampleBuilder.ForWap(item.SampleDate, watch.Id).WhenUnreachable().Create()));
            return Task.CompletedTask;
        }
    }
}
