/*
 * Gives each counter configuration a long-running task that reads a performance counter at the
 * configured interval. Every reading or failure is routed as a CounterResult message to a gateway.
 * Creating the counter is retried each interval until it succeeds, and each failed attempt is
 * reported as a result too. The reading loop runs until the token is cancelled, and the task then
 * ends as cancelled.
 */
namespace Ralnovex.Agent.Modules.Diagnostics.Handlers.Counter
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Ralnovex.Agent.Framework.Modules;
    using Ralnovex.Agent.Messaging;
    using Ralnovex.Agent.Modules.Diagnostics.Handlers.Counter;
    using Ralnovex.Agent.Modules.Diagnostics.Messages;
    using Ralnovex.Common.Utils.Adapters.Diagnostics;
    using Ralnovex.Common.Utils.Adapters.Threading;
    using log4net;

    internal sealed class CounterWatchFactory : IWatchFactory<CounterConfiguration>
    {
        private readonly ModuleContext context;

        private readonly CounterFactory counterFactory;

        private readonly IDelayFactory delayFactory;

        private static readonly ILog log =
            LogManager.GetLogger(
                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Uses the default counter and delay factories; the internal overload lets them be
        /// injected.
        /// </summary>
        public CounterWatchFactory(ModuleContext context)
            : this(context, new CounterFactory(), new DelayFactory())
        {
        }

        internal CounterWatchFactory(ModuleContext context, CounterFactory counterFactory, IDelayFactory delayFactory)
        {
            this.context = context ?? throw new ArgumentNullException("context");
            this.counterFactory = counterFactory ?? throw new ArgumentNullException("counterFactory");
            this.delayFactory = delayFactory ?? throw new ArgumentNullException("delayFactory");
        }

        public Task Create(CounterConfiguration configuration, CancellationToken cancellationToken)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            // Returns the running watch task without awaiting it; the caller owns its lifetime
            // through the token.
            return this.GetCounterValuesAsync(configuration, cancellationToken);
        }

        private async Task GetCounterValuesAsync(CounterConfiguration configuration, CancellationToken cancellationToken)
        {
            CounterPath path = configuration.Path;
            string pathString = path.ToString();

            // Creation may retry forever; cancellation during a retry delay ends the task through
            // Task.Delay's cancellation.
            using (IPerformanceCounter counter = await CreatePerformanceCounterAsync(configuration, cancellationToken))
            {
                while (!cancellationToken.IsCancellationRequested)
                {
                    try
                    {
                        // A read failure is reported and the loop keeps going, so one bad reading
                        // does not stop the watch.
                        float result = counter.NextValue();
                        log.DebugFormat("Read counter value {0}: {1}", pathString, result);
                        this.SendTestResult(new CounterResult(configuration.Id, result));
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error reading performance counter: " + pathString, ex);
                        this.SendTestResult(new CounterResult(configuration.Id, ex));
                    }

                    await this.delayFactory.CreateDelay(configuration.Interval, cancellationToken);
                }

                // The loop only exits on cancellation, so this throw makes the task end as
                // cancelled rather than completed.
                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        private async Task<IPerformanceCounter> CreatePerformanceCounterAsync(CounterConfiguration configuration, CancellationToken cancellationToken)
        {
            IPerformanceCounter counter = null;
            CounterPath path = configuration.Path;

            while (counter == null)
            {
                try
                {
                    // The first NextValue call makes a bad path fail here, where it is retried;
                    // its value is discarded.
                    counter = this.counterFactory.Create(path);
                    counter.NextValue();
                }
                catch (Exception ex)
                {
                    // Disposes a counter that was created but failed its first read before trying
                    // again.
                    counter?.Dispose();
                    counter = null;
                    log.Error("Unable to create performance counter: " + path, ex);
                    this.SendTestResult(new CounterResult(configuration.Id, ex));
                }

                if (counter == null)
                {
                    await Task.Delay(configuration.Interval, cancellationToken);
                }
            }

            return counter;
        }

        /// <summary>
        /// The routing task is not awaited, so the watch loop continues without waiting for
        /// delivery.
        /// </summary>
        private void SendTestResult(CounterResult result)
        {
            IMessageEnvelope envelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(result);
            // Addresses any gateway, under this module's name and the message type name
            // "CounterResult".
            envelope.Header.Destination = AgentUri.CreateGatewayUri(GatewayName.Any, this.context.ModuleName, typeof(CounterResult).Name);
            this.context.RouterManager.GetRouter(envelope).RouteAsync(envelope);
        }
    }
}
