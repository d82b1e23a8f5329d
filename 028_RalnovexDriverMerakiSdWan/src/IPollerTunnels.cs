/*
 * Contract for the tunnels poller, which turns a controller poll item into samples or builds error
 * samples for it.
 */
using Ralnovex.Driver.Meraki.Api.v1;
using Ralnovex.Driver.Samples;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public interface IPollerTunnels
    {
        IEnumerable<Sample> CreateErrorSamples(PollItem<Controller> item);

        /// <summary>
        /// Unlike the other pollers, it takes no device availability task.
        /// </summary>
        Task<IEnumerable<Sample>> PollAsync(
            PollItem<Controller> item,
            LogContext logContext,
            CancellationToken cancellationToken);
    }
}
