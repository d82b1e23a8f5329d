/*
 * Reads an SNMP controller's wireless access point tables and turns them into real-time visibility
 * access point records. ExecuteAsync first checks that the access point table exists and returns
 * null if it does not. Without client querying, it maps access points alone. With it, four more
 * tables are fetched at once. Interface rows are joined to their load parameters to build peak
 * utilization per MAC and band, and station rows are joined to their stats and interface, then
 * grouped under access points.
 */
using Ralnovex.Agent.Modules.WiFi.Contracts.RealTimeVisibility;
using Ralnovex.Agent.Snmp;
using Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.priv.enterprise.airespace.bsnWireless;
using Ralnovex.Common.Utils.Extensions;

using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace Ralnovex.Agent.Modules.TechTest.Queries.Cisco
{
    internal sealed class CiscoAirespaceWapQuery : WapQuery
    {
        /// <summary>
        /// Fixed at construction; decides whether ExecuteAsync fetches only the access point table
        /// or also the four station and interface tables.
        /// </summary>
        private readonly bool queryClients;

        internal CiscoAirespaceWapQuery(bool queryClients, RequestContext context, IManager manager) : base(context, manager)
        {
            this.queryClients = queryClients;
        }

        public async override Task<IList<RtvWirelessAccessPoint>> ExecuteAsync(CancellationToken cancellationToken)
        {
            var accessPointTable = CreateTableQuery<AccessPointEntry>();

            // A missing table yields null rather than an empty list.
            if (!await accessPointTable.ExistsAsync(cancellationToken))
            {
                return null;
            }

            // The fetch is started but not awaited here, so in the client path it runs alongside
            // the four other table fetches.
            var apTableQuery = accessPointTable.GetTableAsync(cancellationToken);

            if (!queryClients)
            {
                var aps = await apTableQuery;

                // Clients and the utilization mapping are both passed as null in this path, so
                // each record's Clients is null.
                return aps.Select(entry => Map(entry, null, null)).ToList();
            }

            // All four tasks are started before any is awaited so the fetches overlap; the awaits
            // below only collect results.
            var mobileStationQuery = QueryTableAsync<MobileStationEntry>(cancellationToken);
            var mobileStatsQuery = QueryTableAsync<MobileStationStatsEntry>(cancellationToken);
            var accessPointInterfaceQuery = QueryTableAsync<AccessPointInterfaceEntry>(cancellationToken);
            var accessPointInterfaceLoadsQuery = QueryTableAsync<AccessPointInterfaceLoadParametersEntry>(cancellationToken);

            var accessPoints = await apTableQuery;
            var mobileStations = await mobileStationQuery;
            var mobileStationStats = await mobileStatsQuery;
            var accessPointInterfaces = await accessPointInterfaceQuery;
            var accessPointInterfaceParams = await accessPointInterfaceLoadsQuery;
            // This is an inner join on Index, so an interface with no load-parameter row, or a
            // parameter row with no interface, adds no utilization.
            var accessPointUtilization = accessPointInterfaces.Join(accessPointInterfaceParams, interfaces => interfaces.Index, parameters => parameters.Index, (apInterface, parameter) => new { apInterface, parameter });
            var maxUtilization = accessPointUtilization.ToMaxUtilizationMapping(e => e.apInterface.AccessPointMacAddress, e => e.apInterface.Channel.FromChannel(), e => e.parameter.ChannelUtilization);
            // A station is dropped if it has no stats row or no interface whose Index equals its
            // AccessPointInterfaceIndex.
            var stationClients = mobileStations
                .Join(mobileStationStats, station => station.Index, stats => stats.Index, (station, stats) => new { station, stats })
                .Join(accessPointInterfaces, entry => entry.station.AccessPointInterfaceIndex, accessPointInterface => accessPointInterface.Index, (entry, accessPointInterface) => new { entry.station, entry.stats, accessPointInterface })
                .Select(entry => new { key = entry.station.AccessPointMacAddress, value = Map(entry.station, entry.stats, entry.accessPointInterface) });

            // GroupJoin keeps every access point, matching client keys against its Index. One with
            // no matches gets an empty sequence, so its Clients becomes an empty list, not null.
            var result = accessPoints
                .GroupJoin(stationClients, accessPoint => accessPoint.Index, clients => clients.key, (accessPoint, clients) => Map(accessPoint, clients.Select(c => c.value), maxUtilization));

            return result.ToList();
        }

        private TableQuery<T> CreateTableQuery<T>() where T: new()
        {
            return TableQuery<T>.Create(Manager, Context, TableQueryMethod.GetBulk, 4);
        }

        /// <summary>
        /// Returns the task unawaited so the caller chooses when to await it.
        /// </summary>
        private Task<IList<T>> QueryTableAsync<T>(CancellationToken cancellationToken) where T : new()
        {
            return CreateTableQuery<T>().GetTableAsync(cancellationToken);
        }

        private static RtvWirelessAccessPoint Map(AccessPointEntry accessPoint, IEnumerable<RtvWirelessAccessPointClient> clients, Dictionary<PhysicalAddress, Dictionary<RadioFrequency, int>> maxUtilization)
        {
            return new RtvWirelessAccessPoint
            {
                Clients = clients?.ToList(),
                MacAddress = accessPoint.MacAddress.ToString("s"),
                MaxUtilization2400MHz = maxUtilization.GetMaxUtilization(accessPoint.MacAddress, RadioFrequency.Band2400MHz),
                MaxUtilization5000MHz = maxUtilization.GetMaxUtilization(accessPoint.MacAddress, RadioFrequency.Band5000MHz),
                Model = accessPoint.Model,
                Name = accessPoint.Name,
                Serial = accessPoint.SerialNumber,
                Location = accessPoint.Location
            };
        }

        /// <summary>
        /// ConnectionTime is always zero here, and Channel comes from the joined interface row
        /// rather than from the station.
        /// </summary>
        private static RtvWirelessAccessPointClient Map(MobileStationEntry station, MobileStationStatsEntry stats, AccessPointInterfaceEntry accessPointInterface)
        {
            return new RtvWirelessAccessPointClient
            {
                // In relation to the wireless access point, BytesSent becomes
                // BytesReceived and vice versa
                BytesReceived = stats.BytesSent,
                BytesSent = stats.BytesReceived,
                Channel = accessPointInterface.Channel,
                ConnectionTime = TimeSpan.Zero,
                IP = station.IPAddress.ToString(),
                MacAddress = station.MacAddress.ToString("s"),
                Ssid = station.Ssid,
                Username = station.UserName,
                SignalNoiseRatio = stats.SignalNoiseRatio
            };
        }
    }
}
