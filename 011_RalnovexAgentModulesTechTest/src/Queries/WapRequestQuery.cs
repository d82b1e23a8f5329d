using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;

namespace Ralnovex.Agent.Modules.TechTest.Queries
{
    /// <summary>
    /// A query for querying the specified TechTest parameters.
    /// </summary>
    internal sealed class WapRequestQuery : SnmpRequestQuery
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WapRequestQuery"/> class.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="contextFactory">The context factory.</param>
        /// <param name="manager">The manager.</param>
        public WapRequestQuery(
            WapRequest request,
            IRequestContextFactory contextFactory,
            IManager manager)
            : base(request, contextFactory, manager)
        {
        }

        /// <summary>
        /// Creates the error response.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <returns></returns>
        protected override SnmpResponse CreateErrorResponse(string error, DnsStatus dnsStatus = 0)
        {
            // The error response keeps the request, while the success response below sets only
            // AccessPoints.
            return new WapResponse { DnsStatus = dnsStatus, Error = error, Request = (WapRequest)Request };
        }

        /// <summary>
        /// Queries the system according to the specified request.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="bindings">The bindings.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A task that when complete has the response.
        /// </returns>
        protected override async Task<SnmpResponse> ExecuteAsync(RequestContext context, IList<Binding> bindings, CancellationToken cancellationToken)
        {
            // No SNMP version probe runs before this, unlike the tech test. The enterprise number
            // from system information selects the vendor query.
            var systemInformationQuery = SystemInformationQuery.Create(context, Manager);
            var info = await systemInformationQuery.ExecuteAsync(cancellationToken);

            // Clients are queried together with access points here.
            var wapQuery = WapQuery.Create(info.EnterpriseNumber, true, context, Manager);
            var accessPoints = await wapQuery.ExecuteAsync(cancellationToken);

            // AccessPoints is null when the vendor has no specific WAP query.
            return new WapResponse { AccessPoints = accessPoints };
        }
    }
}
