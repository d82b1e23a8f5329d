/*
 * Creates each kind of poller, one method per kind, and passes each the log to write to. Two kinds
 * take extra state that lives outside the poller.
 */
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using Ralnovex.Driver.Samples;
using log4net;
using System.Collections.Generic;

namespace Ralnovex.Driver.Meraki.SdWan
{
    public interface IPollerFactory
    {
        IPollerBasicMonitoring CreateDeviceStatus(ILog log);

        /// <summary>
        /// Unlike PollAsync, this takes an already built availability dictionary rather than a
        /// task, so the caller must have it ready at creation time.
        /// </summary>
        IPollerCellular CreateCellularGateways(
            IReadOnlyDictionary<string, DeviceAvailabilityDto> lastDeviceAvailabilities,
            ILog log);

        /// <summary>
        /// The stability metric cache is supplied by the caller, so it can outlive any single
        /// switches poller it is given to.
        /// </summary>
        IPollerSwitches CreateSwitches(ILog log, StabilityMetricCache stabilityMetricCache);

        IPollerTunnels CreateTunnels(ILog log);

        IPollerUplinks CreateUplinks(ILog log);

        IPollerWifi CreateWifi(ILog log);
    }
}
