/*
 * Creates the SdWan pollers. The single IMerakiApi received at construction is shared by every
 * API-backed poller, and each is also given the caller's log. Each call returns a new instance,
 * and the device-status poller gets only the log.
 */
using Ralnovex.Common.Annotations;
using JetBrains.Annotations;
using Ralnovex.Driver.Meraki.Api.v1;
using Ralnovex.Driver.Meraki.Api.v1.Dto;
using Ralnovex.Driver.Samples;
using log4net;
using System;
using System.Collections.Generic;

namespace Ralnovex.Driver.Meraki.SdWan
{
    /// <summary>
    /// Creates pollers for Cisco Meraki devices
    /// </summary>
    /// <seealso cref="IPollerFactory" />
    [AutomapInterface]
    public class PollerFactory : IPollerFactory
    {
        private readonly IMerakiApi api;

        /// <summary>
        /// Initializes a new instance of the <see cref="PollerFactory"/> class.
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="api"/> is <c>null</c>.</exception>
        public PollerFactory([NotNull] IMerakiApi api)
        {
            // Failing here means no poller can later be built with a null API.
            this.api = api ?? throw new ArgumentNullException(nameof(api));
        }

        /// <inheritdoc cref="IPollerFactory.CreateCellularGateways"/>
        public IPollerCellular CreateCellularGateways(IReadOnlyDictionary<string, DeviceAvailabilityDto> lastDeviceAvailabilities, ILog log)
        {
            // The availability map passes through unchecked; if it is null, the cellular poller
            // never marks uplinks back online.
            return new PollerCellular(api, lastDeviceAvailabilities, log);
        }

        /// <inheritdoc cref="IPollerFactory.CreateSwitches"/>
        public IPollerSwitches CreateSwitches(ILog log, StabilityMetricCache stabilityMetricCache)
        {
            // The caller's stability metric cache is handed over as is, so pollers created with
            // the same cache share it.
            return new PollerSwitches(api, log, stabilityMetricCache);
        }

        /// <inheritdoc cref="IPollerFactory.CreateTunnels"/>
        public IPollerTunnels CreateTunnels(ILog log)
        {
            return new PollerTunnels(api, log);
        }

        /// <inheritdoc cref="IPollerFactory.CreateUplinks"/>
        public IPollerUplinks CreateUplinks(ILog log)
        {
            return new PollerUplinks(api, log);
        }

        /// <inheritdoc cref="IPollerFactory.CreateWifi"/>
        public IPollerWifi CreateWifi(ILog log)
        {
            return new PollerWifi(api, log);
        }

        /// <inheritdoc cref="IPollerFactory.CreateDeviceStatus"/>
        public IPollerBasicMonitoring CreateDeviceStatus(ILog log)
        {
            // This poller takes no API, only the log.
            return new PollerBasicMonitoring(log);
        }
    }
}
