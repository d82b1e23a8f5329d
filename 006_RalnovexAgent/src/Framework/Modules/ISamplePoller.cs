/*
 * Waits asynchronously from a given time by an interval and returns a DateTime; the wait takes a
 * cancellation token.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Framework.Modules {
    public interface ISamplePoller {
        Task<DateTime> DelayAsync(DateTime dateTime, TimeSpan interval, CancellationToken cancellationToken);
    }
}
