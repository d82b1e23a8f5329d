/*
 * Builds a WiFi driver for one controller connection. The injected ApiFactory turns the connection
 * details into an API client. That client is wrapped in a UbiquitiWiFiDriver, which shares the
 * logger created in the constructor.
 */
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0;
using log4net;
using System;

namespace Ralnovex.Agent.Driver.WiFi.Ubiquiti
{
    public sealed class UbiquitiDriverFactory : IUbiquitiDriverFactory
    {
        private readonly ILog log;
        private readonly ApiFactory apiFactory;

        public UbiquitiDriverFactory(ApiFactory apiFactory)
        {
            this.apiFactory = apiFactory ?? throw new ArgumentNullException(nameof(apiFactory));
            this.log = LogManager.GetLogger("UbiquitiWiFiDriver");
        }

        public IWiFiDriver Create(ConnectionDetails connection)
        {
            // A null connection is rejected here, before ApiFactory.Create reads its fields.
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            var api = this.apiFactory.Create(connection);
            return new UbiquitiWiFiDriver(api, this.log);
        }
    }
}
