using System;
using System.Configuration;

namespace Ralnovex.Common.Messaging.Http
{
    /// <summary>
    /// Where the gateway is and how long to wait for it: the request timeout and the least time to
    /// wait before trying again after each kind of failure.
    /// </summary>
    public sealed class HttpSettings : ConfigurationElement
    {
        private const string KeyServerAddress = "serverAddress";
        private const string KeyGatewayMessageApiPath = "gatewayMessageApiPath";
        private const string KeyRequestTimeout = "requestTimeout";
        private const string KeyMinCommunicationErrorRetryPeriod = "minCommunicationErrorRetryPeriod";
        private const string KeyMinForbiddenRetryPeriod = "minForbiddenRetryPeriod";
        private const string KeyMinUnauthorisedRetryPeriod = "minUnauthorisedRetryPeriod";

        [ConfigurationProperty(KeyServerAddress, IsRequired = true)]
        public Uri ServerAddress
        {
            get { return (Uri)this[KeyServerAddress]; }
            set { this[KeyServerAddress] = value; }
        }

        [ConfigurationProperty(KeyGatewayMessageApiPath, DefaultValue = "")]
        public string GatewayMessageApiPath
        {
            get { return (string)this[KeyGatewayMessageApiPath]; }
            set { this[KeyGatewayMessageApiPath] = value; }
        }

        [ConfigurationProperty(KeyRequestTimeout, DefaultValue = "00:02:00")]
        public TimeSpan RequestTimeout
        {
            get { return (TimeSpan)this[KeyRequestTimeout]; }
            set { this[KeyRequestTimeout] = value; }
        }

        [ConfigurationProperty(KeyMinCommunicationErrorRetryPeriod, DefaultValue = "00:00:30")]
        public TimeSpan MinCommunicationErrorRetryPeriod
        {
            get { return (TimeSpan)this[KeyMinCommunicationErrorRetryPeriod]; }
            set { this[KeyMinCommunicationErrorRetryPeriod] = value; }
        }

        [ConfigurationProperty(KeyMinForbiddenRetryPeriod, DefaultValue = "00:05:00")]
        public TimeSpan MinForbiddenRetryPeriod
        {
            get { return (TimeSpan)this[KeyMinForbiddenRetryPeriod]; }
            set { this[KeyMinForbiddenRetryPeriod] = value; }
        }

        [ConfigurationProperty(KeyMinUnauthorisedRetryPeriod, DefaultValue = "00:05:00")]
        public TimeSpan MinUnauthorisedRetryPeriod
        {
            get { return (TimeSpan)this[KeyMinUnauthorisedRetryPeriod]; }
            set { this[KeyMinUnauthorisedRetryPeriod] = value; }
        }
    }
}
