/*
 * Turns a credential into a Wi-Fi driver. It rejects a null credential, gets an API client from
 * the shared ApiFactory, and pairs it with one logger created at construction.
 */
using System;
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Ralnovex.Agent.Driver.WiFi.Ruckus.Api;
using Ralnovex.Agent.Driver.WiFi.Ruckus.Api.v9;
using log4net;

namespace Ralnovex.Agent.Driver.WiFi.Ruckus
{
    public sealed class RuckusDriverFactory : IRuckusDriverFactory
    {
        private readonly log4net.ILog log;
        private readonly ApiFactory apiFactory;

        public RuckusDriverFactory(ApiFactory apiFactory)
        {
            this.apiFactory = apiFactory ?? throw new ArgumentNullException(nameof(apiFactory));
            log = LogManager.GetLogger("RuckusWiFiDriver");
        }

        public IWiFiDriver Create(BasicCredential credential)
        {
            if (credential == null) throw new ArgumentNullException(nameof(credential));

            // Credentials that match in username, password and host get the same cached request
            // policy.
            IRuckusApi api = apiFactory.Create(credential);
            return new RuckusWiFiDriver(api, log);
        }
    }
}
