/*
 * Extends the base interface query with NBAR support flags for Cisco devices. It first lets the
 * base class build the interface list. It then reads the NBAR status table only if the enabled
 * column answers a probe. Finally it marks each interface by matching its Index against the table
 * rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Lextm.SharpSnmpLib;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;
using Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.priv.enterprise.cisco.ciscoMgmt.ciscoNbarProtocolDiscoveryMIB.cnpdMIBObjects.cnpdStatus;

namespace Ralnovex.Agent.Modules.TechTest.Queries.Cisco
{
    internal sealed class CiscoNetworkInterfaceQuery : NetworkInterfaceQuery
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly ObjectIdentifier NBarStatusPdEnabled = new ObjectIdentifier("1.3.6.1.4.1.9.9.244.1.1.1.1.1");

        internal CiscoNetworkInterfaceQuery(TechTestRequest request, RequestContext context, IManager manager)
            : base(request, context, manager, null)
        {
        }

        public override async Task<IList<NetworkInterface>> ExecuteAsync(CancellationToken cancellationToken)
        {
            IList<NetworkInterface> networkInterfaces = await base.ExecuteAsync(cancellationToken);
            IReadOnlyList<NbarStatusEntry> nbarStatus = await GetNbarStatusAsync(Request.MaxInterfaces, cancellationToken);
            // ToDictionary throws ArgumentException if two rows share an Index.
            Dictionary<int, bool> nbarEnabled = nbarStatus.ToDictionary(status => status.Index, status => status.Enabled);

            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                bool receiveEnabled;
                // Interfaces with no NBAR row, including every interface when the probe failed,
                // get SupportNbar false.
                if (!nbarEnabled.TryGetValue(networkInterface.Index, out receiveEnabled))
                {
                    receiveEnabled = false;
                }

                networkInterface.SupportNbar = receiveEnabled;
            }

            return networkInterfaces;
        }

        private async Task<IReadOnlyList<NbarStatusEntry>> GetNbarStatusAsync(int maxInterfaces, CancellationToken cancellationToken)
        {
            bool nBarEnabled = await IsFeatureSupportedAsync(NBarStatusPdEnabled, cancellationToken);
            if (nBarEnabled)
            {
                // Walks the status table, passing maxInterfaces from the request as the row bound.
                TableQuery<NbarStatusEntry> query = TableQuery<NbarStatusEntry>.Create(Manager, Context, TableQueryMethod.Walk, 8, maxInterfaces);
                // The walk receives CancellationToken.None, so cancelling the caller's token does
                // not stop it once started.
                IList<NbarStatusEntry> entries = await query.GetTableAsync(CancellationToken.None);

                // Support is logged true only when the walk returned at least one row.
                log.InfoFormat("[{0}] NBAR supported: {1}", Context.Binding.EndPoint, entries.Count > 0);
                return entries.ToList();
            }

            log.InfoFormat("[{0}] NBAR supported: {1}", Context.Binding.EndPoint, false);
            // An empty list keeps the caller's lookup uniform, so it falls back to false for every
            // interface.
            return new List<NbarStatusEntry>();
        }
    }
}
