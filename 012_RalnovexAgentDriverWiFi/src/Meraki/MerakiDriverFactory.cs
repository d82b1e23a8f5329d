/*
 * Builds Meraki WiFi drivers: each Create call asks the injected ApiFactory for an API client from
 * the key, optional organization and certificate flag, then wraps it in a MerakiWiFiDriver that
 * shares one logger.
 */
using System;
using Ralnovex.Agent.Driver.WiFi.Meraki.v1;
using Ralnovex.Driver.Meraki.Api.v1;
using log4net;

namespace Ralnovex.Agent.Driver.WiFi.Meraki
{
    public sealed class MerakiDriverFactory : IMerakiDriverFactory
    {
        private readonly ILog log;
        private readonly ApiFactory apiFactory;

        public MerakiDriverFactory(ApiFactory apiFactory)
        {
            this.apiFactory = apiFactory ?? throw new ArgumentNullException(nameof(apiFactory));

            // Fetched once here, so every driver this factory instance creates logs under the same
            // logger name.
            this.log = LogManager.GetLogger("MerakiWiFiDriver");
        }

        #region IMerakiDriverFactory

        public IMerakiDriver Create(string apiKey, string organizationId = null, bool ignoreCertificateErrors = false)
        {
            // Only the key is required; a null organizationId is passed unchanged to both the API
            // factory and the driver.
            if (apiKey == null)
            {
                throw new ArgumentNullException(nameof(apiKey));
            }

            var api = this.apiFactory.Create(apiKey, organizationId, ignoreCertificateErrors: ignoreCertificateErrors);

            return new MerakiWiFiDriver(
                organizationId,
                api,
                this.log);
        }

        #endregion
    }
}
