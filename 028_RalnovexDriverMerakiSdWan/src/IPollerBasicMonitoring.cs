/*
 * Contract for the basic-monitoring poller: PollAsync turns one controller poll item into samples,
 * and CreateErrorSamples builds samples from the item alone.
 */
using Ralnovex.Driver.Meraki.Api.v1;
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using Ralnovex.Driver.Samples;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public interface IPollerBasicMonitoring
    {
        IEnumerable<Sample> CreateErrorSamples(PollItem<Controller> item);

        /// <summary>
        /// Availabilities arrive as a pending task keyed by string, so one lookup can be handed to
        /// several pollers and each awaits it when needed.
        /// </summary>
        Task<IEnumerable<Sample>> PollAsync(
            PollItem<Controller> item,
            LogContext logContext,
            Task<IReadOnlyDictionary<string, DeviceAvailabilityDto>> deviceAvailabilities,
            CancellationToken cancellationToken);
    }
}
