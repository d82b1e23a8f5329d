using Ralnovex.Agent.Driver.WiFi.ArubaAirwave.Api.v0;
using Ralnovex.Agent.Driver.WiFi.Contracts;
using log4net;
using System;

namespace Ralnovex.Agent.Driver.WiFi.ArubaAirwave
{
    /// <summary>
    /// Builds drivers that share the API factory, and with it the per-connection throttling
    /// policies.
    /// </summary>
    public sealed class ArubaAirwaveDriverFactory : IArubaAirwaveDriverFactory
    {
        private readonly ILog log;
        private readonly ArubaAirwaveApiFactory arubaAirwaveApiFactory;

        /// <summary>
        /// Constructs a new instance of <see cref="ArubaAirwaveDriverFactory"/> with the specified <see cref="ArubaAirwaveApiFactory"/>.
        /// </summary>
        public ArubaAirwaveDriverFactory(ArubaAirwaveApiFactory apiFactory)
        {
            arubaAirwaveApiFactory = apiFactory ?? throw new ArgumentNullException(nameof(apiFactory));
            // This logger is separate from the one the API factory uses.
            log = LogManager.GetLogger("ArubaAirwaveApiFactory");
        }

        /// <summary>
        /// Creates a <see cref="IWiFiDriver"/> with the specified <see cref="ConnectionDetails"/> <paramref name="connection"/>.
        /// </summary>
        public IWiFiDriver Create(ConnectionDetails connection)
        {
            if (connection is null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            var driverApi = arubaAirwaveApiFactory.Create(connection);

            var wifiDriver = new ArubaAirwaveWifiDriver(driverApi, log);
            return wifiDriver;
        }
    }
}
