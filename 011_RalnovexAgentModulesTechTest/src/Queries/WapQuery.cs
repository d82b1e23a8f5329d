using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;
using RtvContractsIs = Ralnovex.Agent.Modules.WiFi.Contracts.RealTimeVisibility;

namespace Ralnovex.Agent.Modules.TechTest.Queries
{
    /// <summary>
    /// Query to determine WAP specific information
    /// </summary>
    internal class WapQuery : SnmpQuery<IList<RtvContractsIs.RtvWirelessAccessPoint>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WapQuery"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="manager">The manager.</param>
        protected WapQuery(RequestContext context, IManager manager)
            : base(context, manager)
        {
        }

        /// <summary>
        /// Creates the specified enterprise number.
        /// </summary>
        /// <param name="enterpriseNumber">The enterprise number.</param>
        /// <param name="queryClients">Whether to query clients at the same time.</param>
        /// <param name="context">The context.</param>
        /// <param name="manager">The manager.</param>
        /// <returns>The query for the specified WAP information</returns>
        public static WapQuery Create(EnterpriseNumber enterpriseNumber, bool queryClients, RequestContext context, IManager manager)
        {
            // Only Cisco and Aruba get vendor queries. Every other enterprise gets this base
            // query, which reports no access points and ignores queryClients.
            switch (enterpriseNumber)
            {
                case EnterpriseNumber.Cisco:
                    return new Cisco.CiscoAirespaceWapQuery(queryClients, context, manager);
                case EnterpriseNumber.ArubaNetworks:
                    return new Aruba.ArubaWapQuery(queryClients, context, manager);
                default:
                    return new WapQuery(context, manager);
            }
        }

        /// <summary>
        /// Queries the system according to the specified request.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A task that when complete has the response.
        /// </returns>
        public override Task<IList<RtvContractsIs.RtvWirelessAccessPoint>> ExecuteAsync(CancellationToken cancellationToken)
        {
            // Null, not an empty list, means there is no access point data for this vendor.
            // Callers and consumers of the response must allow for it.
            return Task.FromResult<IList<RtvContractsIs.RtvWirelessAccessPoint>>(null);
        }
    }
}
