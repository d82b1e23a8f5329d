using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;

namespace Ralnovex.Agent.Modules.TechTest.Queries.MikroTik
{
    /// <summary>
    /// Query to get the MikroTik network interface query.
    /// </summary>
    internal sealed class MikroTikNetworkInterfaceQuery : NetworkInterfaceQuery
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MikroTikNetworkInterfaceQuery"/> class.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="context">The context.</param>
        /// <param name="manager">The manager.</param>
        internal MikroTikNetworkInterfaceQuery(TechTestRequest request, RequestContext context, IManager manager)
            : base(request, context, manager, null)
        {
        }

        /// <summary>
        /// Gets the table query method.
        /// </summary>
        /// <value>The method.</value>
        protected override TableQueryMethod Method => TableQueryMethod.GetNext;
    }
}
