/*
 * Reads Aruba access point data over SNMP and turns it into real-time visibility access point
 * records, optionally with their connected clients. ExecuteAsync first checks that the access
 * point table exists. It then either maps access points alone or starts the WLAN, client and radio
 * table reads before awaiting any of them. Clients are joined to WLANs by WLAN MAC and then to
 * radio entries, and grouped under access points. Per-band maximum utilization from the radio
 * table is attached to each access point. Two Map overloads build the client and access point
 * records.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Modules.WiFi.Contracts.RealTimeVisibility;
using Ralnovex.Agent.Snmp;
using Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.priv.enterprise.aruba.arubaEnterpriseMibModules.arubaAp.aiEnterpriseMibModules;
using Ralnovex.Common.Utils.Extensions;
using ClientEntry = Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.priv.enterprise.aruba.arubaEnterpriseMibModules.arubaAp.aiEnterpriseMibModules.ClientEntry;
using WlanEntry = Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.priv.enterprise.aruba.arubaEnterpriseMibModules.arubaAp.aiEnterpriseMibModules.WlanEntry;

namespace Ralnovex.Agent.Modules.TechTest.Queries.Aruba
{
    internal sealed class ArubaWapQuery : WapQuery
    {
        /// <summary>
        /// When false, only the access point table is read, and each result's Clients and
        /// utilization mapping are passed as null.
        /// </summary>
        private readonly bool queryClients;

        internal ArubaWapQuery(bool queryClients, RequestContext context, IManager manager) : base(context, manager)
        {
            this.queryClients = queryClients;
        }

        public override async Task<IList<RtvWirelessAccessPoint>> ExecuteAsync(CancellationToken cancellationToken)
        {
            var accessPointTable = TableQuery<AccessPointEntry>.Create(
                Manager,
                Context,
                TableQueryMethod.GetNext);

            // A missing table yields null rather than an empty list, so callers must tell "not an
            // Aruba device" apart from "no access points".
            bool exists = await accessPointTable.ExistsAsync(cancellationToken);
            if (!exists)
            {
                return null;
            }

            // Started before the branch so that, in the client path, this read overlaps with the
            // WLAN, client and radio reads started below.
            var accessPointQuery = accessPointTable.GetTableAsync(cancellationToken);

            // Query only the access points if required
            if (!queryClients)
            {
                var accessPointEntries = await accessPointQuery;
                return accessPointEntries
                    .Select(entry => Map(entry, null, null))
                    .ToList();
            }

            var wlanQuery = TableQuery<WlanEntry>
                .Create(Manager, Context, TableQueryMethod.GetNext)
                .GetTableAsync(cancellationToken);

            var clientQuery = TableQuery<ClientEntry>
                .Create(Manager, Context, TableQueryMethod.GetNext)
                .GetTableAsync(cancellationToken);

            var radioQuery = TableQuery<RadioEntry>
                .Create(Manager, Context, TableQueryMethod.GetNext)
                .GetTableAsync(cancellationToken);

            // All four tasks are already running; awaiting in sequence only waits for each result.
            var accessPoints = await accessPointQuery;
            var wlans = await wlanQuery;
            var clientEntries = await clientQuery;
            var radioEntries = await radioQuery;

            // Built from every radio row, keyed by access point MAC and then by the frequency band
            // derived from the channel, matching the dictionary shape the access point Map
            // expects.
            var maxUtilization = radioEntries
                .ToMaxUtilizationMapping(
                    e => e.AccessPointMacAddress,
                    e => e.Channel.FromChannel(),
                    e => e.Utilization64SecondAverage);

            // create key/value pairs of client entry with wlan
            var clientWlanEntries = clientEntries
                .Join(
                    wlans,
                    client => client.WlanMacAddress,
                    wlan => wlan.MacAddress,
                    (client, wlan) => new {client, wlan})
                .ToList();

            // create key/value pairs of client-wlan entry with radio entry
            var clientWlanRadioEntries = clientWlanEntries
                .Join(
                    radioEntries,
                    wlanClient => wlanClient.client.WlanMacAddress,
                    radio => radio.MacAddress,
                    (wlanClient, radio) => new
                    {
                        wlanClient.client,
                        wlanClient.wlan,
                        radio
                    })
                .ToList();

            // create lookup by client entry
            var lookup = clientWlanRadioEntries
                .ToDictionary(x => x.client);

            // update client wlan entry with empty radio entry for clients who weren't found in the radio scan
            foreach (var e in clientWlanEntries.Where(e => !lookup.ContainsKey(e.client)))
            {
                // Both joins are inner joins, so a client whose WLAN MAC matches no WLAN row is
                // dropped entirely. A client with a WLAN but no radio is kept here with a default
                // RadioEntry. The lookup above requires each client to match at most one radio
                // row, since ToDictionary throws on a repeated key.
                clientWlanRadioEntries.Add(new
                {
                    e.client,
                    e.wlan,
                    radio = new RadioEntry() // empty radio entry
                });
            }

            // Deferred projection keyed by the WLAN's access point MAC; it is only evaluated
            // inside the group join below.
            var clients = clientWlanRadioEntries
                .Select(entry => new
                    {
                        entry.wlan.AccessPointMacAddress,
                        value = Map(entry.client, entry.wlan, entry.radio)
                    });

            // A group join, so every access point appears once even with no clients, receiving an
            // empty sequence rather than null. Matching compares the access point's Index with the
            // WLAN's access point MAC.
            var query = from accessPoint in accessPoints
                        join client in clients on accessPoint.Index equals client.AccessPointMacAddress into grouped
                        select Map(accessPoint, grouped.Select(c => c.value), maxUtilization);

            // Forces the whole chain, so every Map call runs here.
            return query.ToList();
        }

        /// <summary>
        /// The wlan and radio arguments are non-null in the client path, though radio may be a
        /// default entry. In that case Channel takes whatever that default holds.
        /// </summary>
        private static RtvWirelessAccessPointClient Map(ClientEntry client, WlanEntry wlan, RadioEntry radio)
        {
            var rtvAccessPoint = new RtvWirelessAccessPointClient
            {
                BytesReceived = client.ReceivedBytes,
                BytesSent = client.TransmittedBytes,
                Channel = radio.Channel,
                ConnectionTime = client.Uptime,
                IP = client.IPAddress.ToString(),
                MacAddress = PhysicalAddressExtensions.ToString(client.MacAddress, "s"),
                SignalNoiseRatio = client.SignalNoiseRatio,
                Ssid = wlan.Essid,
                Username = client.Name
            };

            return rtvAccessPoint;
        }

        /// <summary>
        /// Location is always empty. Clients becomes null only when no client sequence is given, as
        /// in the access-points-only path.
        /// </summary>
        private static RtvWirelessAccessPoint Map(
            AccessPointEntry accessPoint,
            IEnumerable<RtvWirelessAccessPointClient> clients,
            Dictionary<PhysicalAddress, Dictionary<RadioFrequency, int>> maxUtilization)
        {
            var rtvAccessPoint = new RtvWirelessAccessPoint
            {
                Clients = clients?.ToList(),
                MacAddress = PhysicalAddressExtensions.ToString(accessPoint.MacAddress, "s"),
                MaxUtilization2400MHz = RadioFrequencyExtensions.GetMaxUtilization(maxUtilization, accessPoint.MacAddress,
                    RadioFrequency.Band2400MHz),
                MaxUtilization5000MHz = RadioFrequencyExtensions.GetMaxUtilization(maxUtilization, accessPoint.MacAddress,
                    RadioFrequency.Band5000MHz),
                Model = accessPoint.ModelName,
                Name = accessPoint.Name,
                Serial = accessPoint.SerialNumber,
                Location = string.Empty
            };

            return rtvAccessPoint;
        }
    }
}
