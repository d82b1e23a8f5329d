/*
 * Reads a device's network interfaces over SNMP from the interface table and the interface
 * extension table, joins them on row index, and shapes each pair into a NetworkInterface. Create
 * chooses a vendor subclass by enterprise number. Subclasses can change the table query method,
 * supply an index converter, or rewrite interface rows in Transform before the join. ExecuteAsync
 * then keeps only the interfaces that the request's physical and virtual flags admit, logs them,
 * and drops any whose type is not a defined InterfaceType value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Modules.TechTest.Queries.Aruba;
using Ralnovex.Agent.Modules.TechTest.Queries.Cisco;
using Ralnovex.Agent.Modules.TechTest.Queries.DrayTek;
using Ralnovex.Agent.Modules.TechTest.Queries.MikroTik;
using Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.mgmt.mib2.ifMIB.ifMIBObjects;
using Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.mgmt.mib2.interfaces;
using Ralnovex.Agent.Snmp;
using Ralnovex.Agent.Utils;
using log4net;

namespace Ralnovex.Agent.Modules.TechTest.Queries
{
    internal class NetworkInterfaceQuery : SnmpQuery<IList<NetworkInterface>>
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used only by the interface-table query. It is null on the default path and set on the
        /// DrayTek path.
        /// </summary>
        private readonly ITableIndexConverter indexConverter;

        /// <summary>
        /// Callers outside the hierarchy go through Create. A null request throws here, the base
        /// constructor checks context and manager, and a null index converter is accepted.
        /// </summary>
        protected NetworkInterfaceQuery(TechTestRequest request,
            RequestContext context,
            IManager manager,
            ITableIndexConverter indexConverter)
            : base(context, manager)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            this.Request = request;
            this.indexConverter = indexConverter;
        }

        /// <summary>
        /// The SNMP retrieval mode used for both table queries. Subclasses override it when a
        /// device needs another method.
        /// </summary>
        protected virtual TableQueryMethod Method => TableQueryMethod.GetBulk;

        protected TechTestRequest Request { get; }

        /// <summary>
        /// Maps the device's enterprise number to the subclass that handles that vendor. Any
        /// unlisted number gets the plain base query with no index converter.
        /// </summary>
        public static NetworkInterfaceQuery Create(EnterpriseNumber enterpriseNumber,
            TechTestRequest request,
            RequestContext context,
            IManager manager)
        {
            switch (enterpriseNumber)
            {
                case EnterpriseNumber.Cisco:
                    return new CiscoNetworkInterfaceQuery(request, context, manager);
                case EnterpriseNumber.MikroTik:
                    return new MikroTikNetworkInterfaceQuery(request, context, manager);
                case EnterpriseNumber.ArubaNetworks:
                    return new ArubaNetworkInterfaceQuery(request, context, manager);
                case EnterpriseNumber.Draytek:
                    return new DrayTekNetworkInterfaceQuery(request, context, manager, new DrayTekInterfaceIndexConverter());
                default:
                    return new NetworkInterfaceQuery(request, context, manager, null);
            }
        }

        public override async Task<IList<NetworkInterface>> ExecuteAsync(CancellationToken cancellationToken)
        {
            log.InfoFormat("[{0}] Retrieving network interfaces.", Context.Binding.EndPoint);

            TableQuery<InterfaceEntry> interfaceQuery = TableQuery<InterfaceEntry>.Create(
                this.Manager,
                this.Context,
                this.Method,
                indexConverter: indexConverter);

            TableQuery<InterfaceExtensionEntry> aliasQuery = TableQuery<InterfaceExtensionEntry>.Create(
                this.Manager,
                this.Context,
                this.Method);

            // Transform runs before the join, so a subclass's changes to row indexes decide which
            // extension row each interface matches.
            IList<InterfaceEntry> interfaceRows = await interfaceQuery.GetTableAsync(cancellationToken);
            interfaceRows = Transform(interfaceRows).ToList();
            IList<InterfaceExtensionEntry> extensionRows;
            try
            {
                // Any exception from the extension query, not only the empty-table case, leaves
                // the interfaces without extension data instead of failing the whole query.
                extensionRows = await aliasQuery.GetTableAsync(cancellationToken);
            }
            catch (Exception)
            {
                // GetTableAsync not always behaves exactly as we hope, in this case if the table is empty it throws instead of returning a 0-length list
                extensionRows = new List<InterfaceExtensionEntry>();
            }

            // Pairs each interface row with the extension row that has the same index. An
            // interface with no match still yields a row, which is why every read from Extension
            // is null-conditional and falls back to an empty string.
            var rows = interfaceRows.LeftOuterJoin(
                    extensionRows,
                    interfaceRow => interfaceRow.Index,
                    extensionRow => extensionRow.Index,
                    (interfaceRow, extensionRow) => new { Interface = interfaceRow, Extension = extensionRow })
                .Select(row =>
                {
                    var networkInterface = new NetworkInterface
                    {
                        AdminStatus = row.Interface.AdminStatus,
                        Alias = row.Extension?.Alias ?? string.Empty,
                        Name = row.Extension?.Name ?? string.Empty,
                        Description = string.IsNullOrEmpty(row.Interface.Description) ? row.Extension?.Name ?? string.Empty : row.Interface.Description,
                        OperationalStatus = row.Interface.OperationalStatus,
                        Index = row.Interface.Index,
                        IPAddresses = new List<IPAddressEntry>(),
                        Speed = row.Interface.Speed,
                        SupportNbar = false,
                        Type = row.Interface.Type
                    };
                    return networkInterface;
                });

            var filter = CreateFilter(this.Request);
            // The filter returns true for rows to exclude, so comparing its result with false
            // keeps the admitted rows.
            var interfaces = rows.Where(row => filter(row) == false).ToList();

            LogInterfaces(interfaces);

            // Undefined types are removed only after logging. They still count in the logged total
            // and warnings but never reach the result.
            interfaces = interfaces.Where(networkInterface => Enum.IsDefined(typeof(InterfaceType), networkInterface.Type)).ToList();

            return interfaces;
        }

        /// <summary>
        /// Hook that lets a subclass rewrite interface rows before the join. The default returns
        /// the list unchanged.
        /// </summary>
        protected virtual IList<InterfaceEntry> Transform(IList<InterfaceEntry> entries)
        {
            return entries;
        }

        /// <summary>
        /// Builds an exclusion predicate. A null interface is always excluded, a physical one is
        /// kept only when physical interfaces are requested, and a virtual one only when virtual
        /// interfaces are requested. With both flags off, every interface is excluded.
        /// </summary>
        private static Func<NetworkInterface, bool> CreateFilter(TechTestRequest request)
        {
            var includePhysicalInterfaces = request.IncludePhysicalInterfaces;
            var includeVirtualInterfaces = request.IncludeVirtualInterfaces;

            return networkInterface =>
            {
                if (networkInterface == null)
                {
                    return true;
                }

                if (includePhysicalInterfaces && networkInterface.IsPhysicalInterface())
                {
                    return false;
                }

                if (includeVirtualInterfaces && networkInterface.IsVirtualInterface())
                {
                    return false;
                }

                return true;
            };
        }

        /// <summary>
        /// Always logs the count. When info logging is on, it also writes one line per interface
        /// and a warning for each undefined type.
        /// </summary>
        private void LogInterfaces(IReadOnlyCollection<NetworkInterface> interfaces)
        {
            log.InfoFormat("[{0}] Retrieved {1} interfaces.", Context.Binding.EndPoint, interfaces.Count);

            if (log.IsInfoEnabled)
            {
                foreach (var networkInterface in interfaces)
                {
                    if (Enum.IsDefined(typeof(InterfaceType), networkInterface.Type) == false)
                    {
                        log.WarnFormat("Interface type is not defined: {0}", networkInterface.Type);
                    }

                    log.InfoFormat(
                        "[{0} - {1}] AdminStatus: {2} Description: {3} Name: {4} OperationalStatus: {5} Speed: {6} SupportsNBar: {7} Type: {8} Alias: {9}",
                        networkInterface.Index,
                        Context.Binding.EndPoint,
                        networkInterface.AdminStatus,
                        networkInterface.Description,
                        networkInterface.Name,
                        networkInterface.OperationalStatus,
                        networkInterface.Speed,
                        networkInterface.SupportNbar,
                        networkInterface.Type,
                        networkInterface.Alias);
                }
            }
        }
    }
}
