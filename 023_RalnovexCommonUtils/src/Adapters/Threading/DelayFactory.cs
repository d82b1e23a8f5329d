/*
 * Creates cancellable Task.Delay waits behind IDelayFactory, so code that waits can be tested
 * without real pauses.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Common.Utils.Adapters.Threading
{
    public class DelayFactory : IDelayFactory
    {
        public Task CreateDelay(TimeSpan waitTime, CancellationToken cancellationToken)
        {
            return Task.Delay(waitTime, cancellationToken);
        }
    }
}
