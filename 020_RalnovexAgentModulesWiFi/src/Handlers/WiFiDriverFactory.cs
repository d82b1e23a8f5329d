/*
 * Turns a controller type plus an untyped connection-details object into a WiFi driver. Create
 * switches on the type. Each private builder casts the details with `as` to the matching vendor
 * class and rejects anything else, then copies the fields into the vendor API's own credential or
 * connection-details object. Meraki, Ruckus, Ubiquiti and Aruba Airwave drivers come from vendor
 * factories built once in the constructor, while Aerohive drivers are assembled directly on every
 * call. All of them share the one HTTP client factory passed in.
 */
using System;
using System.ComponentModel;
using Ralnovex.Agent.Driver.WiFi.Aerohive;
using Ralnovex.Agent.Driver.WiFi.Aerohive.v2;
using Ralnovex.Agent.Driver.WiFi.Aerohive.Api.v1;
using Ralnovex.Agent.Driver.WiFi.Contracts;
using Ralnovex.Agent.Driver.WiFi.Meraki;
using Ralnovex.Agent.Driver.WiFi.Ruckus;
using Ralnovex.Agent.Driver.WiFi.Ubiquiti;
using Ralnovex.Agent.Driver.WiFi.ArubaAirwave;
using Ralnovex.Agent.Modules.WiFi.Contracts;
using Ralnovex.Common.Adapters.Net.Http;
using log4net;
using ArubaAirwaveApiConnectionDetails=Ralnovex.Agent.Driver.WiFi.ArubaAirwave.Api.v0.ConnectionDetails;
using ApiConnectionDetails = Ralnovex.Agent.Driver.WiFi.Ubiquiti.Api.v0.ConnectionDetails;

namespace Ralnovex.Agent.Modules.WiFi.Handlers
{
    public class WiFiDriverFactory : IWiFiDriverFactory
    {
        private readonly IHttpClientFactory httpClientFactory;
        /// <summary>
        /// Only Aerohive drivers receive this flag; the other vendor factories are not given it.
        /// </summary>
        private readonly bool includeSimulatedData;
        private readonly IMerakiDriverFactory merakiDriverFactory;
        private readonly IRuckusDriverFactory ruckusDriverFactory;
        private readonly IUbiquitiDriverFactory ubiquitiDriverFactory;
        private readonly IArubaAirwaveDriverFactory ArubaAirwaveDriverFactory;

        /// <summary>
        /// Throws ArgumentNullException on a null HTTP client factory before anything is built.
        /// Each vendor factory is constructed here and then reused by every later Create call on
        /// this instance.
        /// </summary>
        public WiFiDriverFactory(bool includeSimulatedData, IHttpClientFactory httpClientFactory)
        {
            if (httpClientFactory == null) throw new ArgumentNullException("httpClientFactory");
            this.includeSimulatedData = includeSimulatedData;
            this.httpClientFactory = httpClientFactory;
            merakiDriverFactory = new MerakiDriverFactory(new Ralnovex.Driver.Meraki.Api.v1.ApiFactory(httpClientFactory));
            ruckusDriverFactory = new RuckusDriverFactory(new Driver.WiFi.Ruckus.ApiFactory(httpClientFactory));
            ubiquitiDriverFactory = new UbiquitiDriverFactory(new Driver.WiFi.Ubiquiti.ApiFactory(httpClientFactory));
            ArubaAirwaveDriverFactory = new ArubaAirwaveDriverFactory(new Driver.WiFi.ArubaAirwave.ArubaAirwaveApiFactory(httpClientFactory));
        }

        /// <summary>
        /// An enum value with no matching case, such as one cast from an int with no defined
        /// member, throws InvalidEnumArgumentException carrying the numeric value. Details of the
        /// wrong vendor, e.g. RuckusConnectionDetails with ControllerType.Ubiquiti, fail in the
        /// builder with ArgumentException. Null details fail the same way because `as` yields null.
        /// </summary>
        public IWiFiDriver Create(ControllerType controllerType, object connectionDetails)
        {
            switch (controllerType)
            {
                case ControllerType.Aerohive:
                        return CreateAerohiveDriver(connectionDetails);
                case ControllerType.Meraki:
                        return CreateMerakiDriver(connectionDetails);
                case ControllerType.Ruckus:
                        return CreateRuckusDriver(connectionDetails);
                case ControllerType.Ubiquiti:
                        return CreateUbiquitiDriver(connectionDetails);
                case ControllerType.ArubaAirwave:
                        return CreateArubaAirwave(connectionDetails);
                default:
                    throw new InvalidEnumArgumentException("controllerType", (int) controllerType,
                        typeof (ControllerType));
            }
        }

        private IWiFiDriver CreateAerohiveDriver(object connectionDetails)
        {
            var typedConnectionDetails = connectionDetails as AerohiveConnectionDetails;
            if (typedConnectionDetails == null)
            {
                throw new ArgumentException("Connection details were not of the expected type.");
            }

            // The connection details are repackaged as an OAuth2 credential; the values are copied
            // as they stand, with no validation here.
            var aerohiveConnectionDetails = new OAuth2Credential
            {
                ClientId = typedConnectionDetails.ClientId,
                ClientSecret = typedConnectionDetails.ClientSecret,
                Password = typedConnectionDetails.Password,
                RedirectUri = typedConnectionDetails.RedirectUri,
                User = typedConnectionDetails.User
            };
            // Each Aerohive driver gets a new API object over the shared HTTP client factory, plus
            // a logger named after the driver type.
            var aerohiveApi = new AerohiveApi(aerohiveConnectionDetails, httpClientFactory);
            var log = LogManager.GetLogger(typeof (AerohiveWiFiDriver));
            return new AerohiveWiFiDriver(aerohiveApi, log, includeSimulatedData);
        }

        private IWiFiDriver CreateMerakiDriver(object connectionDetails)
        {
            var typedConnectionDetails = connectionDetails as MerakiConnectionDetails;

            if (typedConnectionDetails == null)
            {
                throw new ArgumentException("Connection details were not of the expected type.");
            }
            // Only the API key and organization id are forwarded, with false as the final
            // argument.
            return merakiDriverFactory.Create(typedConnectionDetails.ApiKey, typedConnectionDetails.OrganizationId, false);
        }

        private IWiFiDriver CreateRuckusDriver(object connectionDetails)
        {
            var typedConnectionDetails = connectionDetails as RuckusConnectionDetails;
            if (typedConnectionDetails == null)
            {
                throw new ArgumentException("Connection details were not of the expected type.");
            }

            // Hostname, username and password are all that the Ruckus factory receives.
            var ruckusConnectionDetails = new Driver.WiFi.Ruckus.Api.v9.BasicCredential
            {
                Username = typedConnectionDetails.Username,
                Password = typedConnectionDetails.Password,
                Hostname = typedConnectionDetails.Hostname
            };

            return ruckusDriverFactory.Create(ruckusConnectionDetails);
        }

        private IWiFiDriver CreateUbiquitiDriver(object connectionDetails)
        {
            var typedConnectionDetails = connectionDetails as UbiquitiConnectionDetails;
            if (typedConnectionDetails == null)
            {
                throw new ArgumentException("Connection details were not of the expected type.");
            }

            // Seven fields are copied one-to-one into the Ubiquiti API's ConnectionDetails
            // (aliased as ApiConnectionDetails), including the site name and the certificate-error
            // flag.
            var ubiquitiConnectionDetails = new ApiConnectionDetails
            {
                Username = typedConnectionDetails.Username,
                Password = typedConnectionDetails.Password,
                Address = typedConnectionDetails.Address,
                MaxConcurrentRequests = typedConnectionDetails.MaxConcurrentRequests,
                Port = typedConnectionDetails.Port,
                IgnoreCertificateErrors = typedConnectionDetails.IgnoreCertificateErrors,
                SiteName = typedConnectionDetails.SiteName
            };
            return ubiquitiDriverFactory.Create(ubiquitiConnectionDetails);
        }

        private IWiFiDriver CreateArubaAirwave(object connectionDetails)
        {
            var typedConnectionDetails = connectionDetails as ArubaAirwaveConnectionDetails;
            if (typedConnectionDetails == null)
            {
                throw new ArgumentException("Connection details were not of the expected type.");
            }

            // This follows the same shape as the Ubiquiti mapping but without a site name; the
            // target is the Aruba Airwave v0 ConnectionDetails alias.
            var arubaAirwaveConnectionDetails = new ArubaAirwaveApiConnectionDetails
            {
                Username = typedConnectionDetails.Username,
                Password = typedConnectionDetails.Password,
                Address = typedConnectionDetails.Address,
                MaxConcurrentRequests = typedConnectionDetails.MaxConcurrentRequests,
                Port = typedConnectionDetails.Port,
                IgnoreCertificateErrors = typedConnectionDetails.IgnoreCertificateErrors,
            };
            return ArubaAirwaveDriverFactory.Create(arubaAirwaveConnectionDetails);
        }
    }
}
