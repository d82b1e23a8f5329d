/*
 * Each public method, directly or through an overload, fills a path template with uriBuilder.Build
 * and adds a query from the Query helpers. It then passes the URI to one of three readers:
 * GetAsync for a single object, GetListAsync for paged JSON arrays, or GetItemsAsync for metadata
 * containers. All three fetch through GetPageAsync, which builds a handler and client for each
 * page and runs the GET through the policy. It returns the body together with the next page's URI
 * from NextPage. Spans are sent as whole seconds, and array parameters as one entry per element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Newtonsoft.Json;
using Polly;
using Ralnovex.Common.Adapters.Net.Http;
using Ralnovex.Driver.Api;
using Ralnovex.Driver.Meraki.Api.Common;
using Ralnovex.Driver.Meraki.Api.v1.Dto;

namespace Ralnovex.Driver.Meraki.Api.v1
{
    /// <summary>
    /// Meraki Dashboard API v1 client: every call goes through the policy, with the API key in the
    /// X-Cisco-Meraki-API-Key header; a list follows the Link header's rel=next pages, and a list
    /// of items with metadata also stops when the metadata counts no more remaining.
    /// </summary>
    sealed class MerakiApi : IMerakiApi
    {
        /// <summary>
        /// The header name that carries the key on every request.
        /// </summary>
        public const string ApiKeyHeader = "X-Cisco-Meraki-API-Key";

        private readonly string apiKey;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly MerakiUriBuilder uriBuilder;
        private readonly IAsyncPolicy<HttpResponseMessage> policy;
        private readonly int maxParallelization;
        private readonly ILog log;
        private readonly bool ignoreCertificateErrors;

        /// <summary>
        /// The key, factory, URI builder and policy are required, and a null log falls back to a
        /// logger for MerakiApi. maxParallelization is not checked here, because GetPageAsync
        /// raises it to at least 1.
        /// </summary>
        public MerakiApi(string apiKey, IHttpClientFactory httpClientFactory, MerakiUriBuilder uriBuilder, IAsyncPolicy<HttpResponseMessage> policy, int maxParallelization, ILog log, bool ignoreCertificateErrors)
        {
            this.apiKey = apiKey ?? throw new ArgumentNullException(nameof(apiKey));
            this.httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            this.uriBuilder = uriBuilder ?? throw new ArgumentNullException(nameof(uriBuilder));
            this.policy = policy ?? throw new ArgumentNullException(nameof(policy));
            this.maxParallelization = maxParallelization;
            this.log = log ?? LogManager.GetLogger(typeof(MerakiApi));
            this.ignoreCertificateErrors = ignoreCertificateErrors;
        }

        /// <summary>
        /// Query(TimeSpan) sends the span as whole seconds in timespan: five minutes gives
        /// timespan=300, and 90.9 seconds gives 90.
        /// </summary>
        public Task<IList<SwitchPortStatusDto>> GetDeviceSwitchPortsStatusesAsync(string serial, TimeSpan timespan, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<SwitchPortStatusDto>(uriBuilder.Build("devices/{0}/switch/ports/statuses", Query(timespan), serial), logContext, cancellationToken);

        /// <summary>
        /// The date goes as t0 in round-trip "o" format after conversion to UTC, so a local time is
        /// shifted first; Query escapes it, which turns its colons into %3A.
        /// </summary>
        public Task<IList<SwitchPortStatusDto>> GetDeviceSwitchPortsStatusesAsync(string serial, DateTime date, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<SwitchPortStatusDto>(uriBuilder.Build("devices/{0}/switch/ports/statuses", Query(("t0", date.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture))), serial), logContext, cancellationToken);

        public Task<IList<SwitchPortsPacketsDto>> GetDeviceSwitchPortsStatusesPacketsAsync(string serial, TimeSpan timespan, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<SwitchPortsPacketsDto>(uriBuilder.Build("devices/{0}/switch/ports/statuses/packets", Query(timespan), serial), logContext, cancellationToken);

        /// <summary>
        /// A null query adds no parameters; GetAsync reads one object and does not follow paging.
        /// </summary>
        public Task<UplinkSettingsDto> GetNetworkApplianceTrafficShapingUplinkBandwidthAsync(string networkId, LogContext logContext, CancellationToken cancellationToken) =>
            GetAsync<UplinkSettingsDto>(uriBuilder.Build("networks/{0}/appliance/trafficShaping/uplinkBandwidth", null, networkId), logContext, cancellationToken);

        public Task<IList<UplinkUsageHistoryDto>> GetNetworkApplianceUplinksUsageHistoryAsync(string networkId, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<UplinkUsageHistoryDto>(uriBuilder.Build("networks/{0}/appliance/uplinks/usageHistory", null, networkId), logContext, cancellationToken);

        public Task<NetworkSnmpSettingsDto> GetNetworkSnmpAsync(string networkId, LogContext logContext, CancellationToken cancellationToken) =>
            GetAsync<NetworkSnmpSettingsDto>(uriBuilder.Build("networks/{0}/snmp", null, networkId), logContext, cancellationToken);

        /// <summary>
        /// Passes online as false, whose statuses[] value is null and is therefore dropped by
        /// Query, so clients are not limited to online ones.
        /// </summary>
        public Task<IList<NetworkClientDto>> GetNetworkWirelessClientsAsync(string networkId, TimeSpan period, LogContext logContext, CancellationToken cancellationToken) =>
            GetNetworkWirelessClientsAsync(networkId, period, false, logContext, cancellationToken);

        /// <summary>
        /// With online true, the request also carries statuses[]=Online.
        /// </summary>
        public Task<IList<NetworkClientDto>> GetNetworkWirelessClientsAsync(string networkId, TimeSpan period, bool online, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<NetworkClientDto>(uriBuilder.Build("networks/{0}/clients", Query(period, ("statuses[]", online ? "Online" : null)), networkId), logContext, cancellationToken);

        /// <summary>
        /// A null deviceSerial leaves that parameter out of the query.
        /// </summary>
        public Task<IList<WirelessUsageHistoryDto>> GetNetworkWirelessUsageHistoryAsync(string networkId, string deviceSerial, TimeSpan period, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<WirelessUsageHistoryDto>(uriBuilder.Build("networks/{0}/wireless/usageHistory", Query(period, ("deviceSerial", deviceSerial)), networkId), logContext, cancellationToken);

        public Task<IList<OrganizationDeviceUplinkDto>> GetOrganizationApplianceUplinkStatusesAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<OrganizationDeviceUplinkDto>(uriBuilder.Build("organizations/{0}/appliance/uplink/statuses", null, organizationId), logContext, cancellationToken);

        public Task<IList<UplinkUsageByNetworkDto>> GetOrganizationApplianceUplinksUsageByNetworkAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<UplinkUsageByNetworkDto>(uriBuilder.Build("organizations/{0}/appliance/uplinks/usage/byNetwork", null, organizationId), logContext, cancellationToken);

        public Task<IList<TunnelStatsDto>> GetOrganizationApplianceVpnStatsAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<TunnelStatsDto>(uriBuilder.Build("organizations/{0}/appliance/vpn/stats", null, organizationId), logContext, cancellationToken);

        public Task<IList<TunnelStatusDto>> GetOrganizationApplianceVpnStatusesAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<TunnelStatusDto>(uriBuilder.Build("organizations/{0}/appliance/vpn/statuses", null, organizationId), logContext, cancellationToken);

        public Task<OrganizationDto> GetOrganizationAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken) =>
            GetAsync<OrganizationDto>(uriBuilder.Build("organizations/{0}", null, organizationId), logContext, cancellationToken);

        public Task<IList<CellularGatewayStatusDto>> GetOrganizationCellularGatewayUplinkStatusesAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<CellularGatewayStatusDto>(uriBuilder.Build("organizations/{0}/cellularGateway/uplink/statuses", null, organizationId), logContext, cancellationToken);

        public Task<IList<DeviceDto>> GetOrganizationDevicesAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<DeviceDto>(uriBuilder.Build("organizations/{0}/devices", null, organizationId), logContext, cancellationToken);

        /// <summary>
        /// Each product type becomes its own productTypes[] parameter, so an array of two types
        /// gives two. A null array is left out rather than sent empty.
        /// </summary>
        public Task<IList<DeviceAvailabilityDto>> GetOrganizationDevicesAvailabilitiesAsync(string organizationId, string[] productTypes, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<DeviceAvailabilityDto>(uriBuilder.Build("organizations/{0}/devices/availabilities", Query(("productTypes[]", productTypes)), organizationId), logContext, cancellationToken);

        public Task<IList<DeviceChangeHistoryDto>> GetOrganizationDevicesAvailabilitiesChangeHistoryAsync(string organizationId, TimeSpan period, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<DeviceChangeHistoryDto>(uriBuilder.Build("organizations/{0}/devices/availabilities/changeHistory", Query(period), organizationId), logContext, cancellationToken);

        /// <summary>
        /// An overview is one object, so only the first page is read.
        /// </summary>
        public Task<DeviceOverviewDto> GetOrganizationDevicesOverviewByModelAsync(string organizationId, string[] productTypes, LogContext logContext, CancellationToken cancellationToken) =>
            GetAsync<DeviceOverviewDto>(uriBuilder.Build("organizations/{0}/devices/overview/byModel", Query(("productTypes[]", productTypes)), organizationId), logContext, cancellationToken);

        /// <summary>
        /// Statuses are null here, so only product types filter the request.
        /// </summary>
        public Task<IList<DeviceStatusDto>> GetOrganizationDevicesStatusesAsync(string organizationId, string[] productTypes, LogContext logContext, CancellationToken cancellationToken) =>
            GetOrganizationDevicesStatusesAsync(organizationId, productTypes, null, logContext, cancellationToken);

        /// <summary>
        /// Both arrays expand to repeated parameters, product types first.
        /// </summary>
        public Task<IList<DeviceStatusDto>> GetOrganizationDevicesStatusesAsync(string organizationId, string[] productTypes, string[] statuses, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<DeviceStatusDto>(uriBuilder.Build("organizations/{0}/devices/statuses", Query(("productTypes[]", productTypes), ("statuses[]", statuses)), organizationId), logContext, cancellationToken);

        public Task<IList<UplinkLossAndLatencyDto>> GetOrganizationDevicesUplinksLossAndLatencyAsync(string organizationId, TimeSpan period, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<UplinkLossAndLatencyDto>(uriBuilder.Build("organizations/{0}/devices/uplinksLossAndLatency", Query(period), organizationId), logContext, cancellationToken);

        public Task<IList<InventoryDto>> GetOrganizationInventoryDevicesAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<InventoryDto>(uriBuilder.Build("organizations/{0}/inventory/devices", null, organizationId), logContext, cancellationToken);

        public Task<LicensesOverviewDto> GetOrganizationLicensesOverviewAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken) =>
            GetAsync<LicensesOverviewDto>(uriBuilder.Build("organizations/{0}/licenses/overview", null, organizationId), logContext, cancellationToken);

        public Task<IList<NetworkDto>> GetOrganizationNetworksAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<NetworkDto>(uriBuilder.Build("organizations/{0}/networks", null, organizationId), logContext, cancellationToken);

        public Task<IList<OrganizationDto>> GetOrganizationsAsync(LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<OrganizationDto>(uriBuilder.Build("organizations", null), logContext, cancellationToken);

        public Task<IList<PortsBySwitchDto>> GetOrganizationSwitchPortsBySwitchAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<PortsBySwitchDto>(uriBuilder.Build("organizations/{0}/switch/ports/bySwitch", null, organizationId), logContext, cancellationToken);

        /// <summary>
        /// Serials are null, so the request is not limited to particular switches.
        /// </summary>
        public Task<IList<DeviceSwitchPortStatusDto>> GetOrganizationSwitchPortsStatusesBySwitchAsync(string organizationId, TimeSpan timespan, LogContext logContext, CancellationToken cancellationToken) =>
            GetOrganizationSwitchPortsStatusesBySwitchAsync(organizationId, timespan, logContext, null, cancellationToken);

        /// <summary>
        /// This answer comes as items with metadata, so GetItemsAsync reads it and may stop on the
        /// metadata before the Link header runs out.
        /// </summary>
        public Task<IList<DeviceSwitchPortStatusDto>> GetOrganizationSwitchPortsStatusesBySwitchAsync(string organizationId, TimeSpan timespan, LogContext logContext, string[] serials, CancellationToken cancellationToken) =>
            GetItemsAsync<DeviceSwitchPortStatusDto>(uriBuilder.Build("organizations/{0}/switch/ports/statuses/bySwitch", Query(timespan, ("serials[]", serials)), organizationId), logContext, cancellationToken);

        public Task<IList<SwitchPortUsageByDeviceByIntervalDto>> GetOrganizationSwitchPortsUsageHistoryByDeviceByIntervalAsync(string organizationId, TimeSpan period, TimeSpan interval, LogContext logContext, CancellationToken cancellationToken) =>
            GetOrganizationSwitchPortsUsageHistoryByDeviceByIntervalAsync(organizationId, period, interval, logContext, null, cancellationToken);

        /// <summary>
        /// Both spans are sent as whole seconds: a one-day period at a one-hour interval gives
        /// timespan=86400 and interval=3600, followed by any serials[].
        /// </summary>
        public Task<IList<SwitchPortUsageByDeviceByIntervalDto>> GetOrganizationSwitchPortsUsageHistoryByDeviceByIntervalAsync(string organizationId, TimeSpan period, TimeSpan interval, LogContext logContext, string[] serials, CancellationToken cancellationToken) =>
            GetItemsAsync<SwitchPortUsageByDeviceByIntervalDto>(uriBuilder.Build("organizations/{0}/switch/ports/usage/history/byDevice/byInterval",
                Query(period, ("interval", Seconds(interval)), ("serials[]", serials)), organizationId), logContext, cancellationToken);

        public Task<IList<AccessPointDto>> GetOrganizationWirelessClientsOverviewByDeviceAsync(string organizationId, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<AccessPointDto>(uriBuilder.Build("organizations/{0}/wireless/clients/overview/byDevice", null, organizationId), logContext, cancellationToken);

        public Task<IList<WirelessChannelUtilization>> GetOrganizationWirelessDevicesChannelUtilizationByDeviceAsync(string organizationId, TimeSpan period, LogContext logContext, CancellationToken cancellationToken) =>
            GetListAsync<WirelessChannelUtilization>(uriBuilder.Build("organizations/{0}/wireless/devices/channelUtilization/byDevice", Query(period), organizationId), logContext, cancellationToken);

        /// <summary>
        /// Truncates to whole seconds and formats with the invariant culture, so no
        /// culture-specific digits or separators appear.
        /// </summary>
        private static string Seconds(TimeSpan value) => ((long)value.TotalSeconds).ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// timespan always comes first, followed by the given parameters in their order.
        /// </summary>
        private static string Query(TimeSpan timespan, params (string Key, object Value)[] parameters) =>
            Query(new[] { ("timespan", (object)Seconds(timespan)) }.Concat(parameters).ToArray());

        /// <summary>
        /// A string value adds one parameter, an array one per element; nulls are left out.
        /// </summary>
        private static string Query(params (string Key, object Value)[] parameters)
        {
            var query = new QueryString();
            foreach (var (key, value) in parameters)
            {
                // Only string and string[] values are added; anything else, null included, adds
                // nothing, which is why spans are turned into strings by Seconds first. Each value
                // is escaped with Uri.EscapeDataString before it is added.
                if (value is string[] values)
                    query.Add(key, values.Select(Uri.EscapeDataString).ToArray());
                else if (value is string text)
                    query.Add(key, Uri.EscapeDataString(text));
            }

            return query.ToString();
        }

        /// <summary>
        /// A body of JSON null gives default(T), and no further page is read.
        /// </summary>
        private async Task<T> GetAsync<T>(Uri uri, LogContext logContext, CancellationToken cancellationToken) =>
            JsonConvert.DeserializeObject<T>((await GetPageAsync(uri, logContext, cancellationToken)).Content);

        /// <summary>
        /// Follows each page's next link until there is none, appending the pages in order: pages
        /// of 1000, 1000 and 12 items give 1012.
        /// </summary>
        private async Task<IList<T>> GetListAsync<T>(Uri uri, LogContext logContext, CancellationToken cancellationToken)
        {
            var results = new List<T>();
            for (Uri next = uri; next != null;)
            {
                var page = await GetPageAsync(next, logContext, cancellationToken);
                // A page whose body is JSON null adds nothing instead of failing.
                results.AddRange(JsonConvert.DeserializeObject<List<T>>(page.Content) ?? new List<T>());
                next = page.Next;
            }

            return results;
        }

        private async Task<IList<T>> GetItemsAsync<T>(Uri uri, LogContext logContext, CancellationToken cancellationToken) where T : new()
        {
            var results = new List<T>();
            for (Uri next = uri; next != null;)
            {
                var page = await GetPageAsync(next, logContext, cancellationToken);
                var container = JsonConvert.DeserializeObject<MetadataContainer<T>>(page.Content);
                if (container?.Items != null)
                    results.AddRange(container.Items);
                // Stops when the body parses to null or the container reports IsCompleted, even if
                // a next link is present; otherwise it follows the Link header.
                next = container == null || container.IsCompleted ? null : page.Next;
            }

            return results;
        }

        /// <summary>
        /// One page's body and the URI of the next page, if the Link header names one. An answer
        /// other than success throws HttpContentException with the body.
        /// </summary>
        private async Task<(string Content, Uri Next)> GetPageAsync(Uri uri, LogContext logContext, CancellationToken cancellationToken)
        {
            // A new handler and client are made for every page. MaxConnectionsPerServer is
            // maxParallelization raised to at least 1, so 0 or a negative value gives 1.
            var handler = new HttpClientHandler { MaxConnectionsPerServer = Math.Max(1, maxParallelization) };
            if (ignoreCertificateErrors)
                handler.ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => true;

            // At debug level the handler is wrapped in a LoggingHandler, which is also given the
            // API key; the client is disposed once the page has been read.
            using (var client = log.IsDebugEnabled ? httpClientFactory.Create(new LoggingHandler(log, new[] { apiKey }, handler)) : httpClientFactory.Create(handler))
            {
                // TryAddWithoutValidation sends the key as given, without header-value validation.
                client.DefaultRequestHeaders.TryAddWithoutValidation(ApiKeyHeader, apiKey);
                client.DefaultRequestHeaders.Accept.ParseAdd(ContentTypes.ApplicationJson);

                // The policy runs the GET with the caller's token and a Polly Context named by the
                // request path and carrying logContext; every attempt reuses this client and URI.
                using (var response = await policy.ExecuteAsync((context, token) => client.GetAsync(uri, token), new Context(uri.AbsolutePath, logContext), cancellationToken))
                {
                    // The body is read before the status check, so a failed answer's body reaches
                    // both the log and the exception; a response without content reads as empty.
                    var content = response.Content == null ? string.Empty : await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                    {
                        log.WarnFormat("{0} GET {1} answered {2}: {3}", logContext, uri.AbsolutePath, (int)response.StatusCode, content);
                        // The throw leaves the paging loops, so pages already collected by
                        // GetListAsync or GetItemsAsync are discarded and the caller gets only the
                        // exception.
                        throw new HttpContentException(response.StatusCode, $"{uri.AbsolutePath} answered {(int)response.StatusCode} {response.ReasonPhrase}", content);
                    }

                    // The next link is taken from this same response.
                    return (content, NextPage(response));
                }
            }
        }

        /// <summary>
        /// The rel=next target of a Link header such as &lt;https://host/api/v1/x?startingAfter=a&gt;; rel=next.
        /// </summary>
        private static Uri NextPage(HttpResponseMessage response)
        {
            // Without a Link header, paging ends.
            if (!response.Headers.TryGetValues("Link", out var values))
                return null;

            // One header value may hold several links separated by commas, and the first one
            // marked rel=next wins: "<u1>; rel=prev, <u2>; rel=next" gives u2.
            foreach (var link in values.SelectMany(value => value.Split(',')))
            {
                var parts = link.Split(';');
                // The part before the first semicolon is the target. The others are trimmed and
                // stripped of quotes, so rel="next" also matches.
                if (parts.Skip(1).Any(part => part.Trim().Replace("\"", "") == "rel=next"))
                    return new Uri(parts[0].Trim().TrimStart('<').TrimEnd('>'));
            }

            return null;
        }
    }
}
