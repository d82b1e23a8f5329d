/*
 * Classes a device as a switch exactly when the base query's IsFeatureSupportedAsync reports the
 * fixed switchOid identifier as supported, passing the cancellation token through; no interface
 * descriptions are inspected and the answer is returned unchanged.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;
using Lextm.SharpSnmpLib;

namespace Ralnovex.Agent.Modules.TechTest.Queries.Juniper
{
    internal sealed class RuckusIsSwitchQuery : IsSwitchQuery
    {
        public RuckusIsSwitchQuery(IEnumerable<NetworkInterface> interfaces, RequestContext context, IManager manager)
            : base(interfaces, context, manager)
        {
        }

        public override async Task<bool> ExecuteAsync(CancellationToken cancellationToken)
        {
            bool result = await IsFeatureSupportedAsync(switchOid, cancellationToken);

            return result;
        }

        private static readonly ObjectIdentifier switchOid = new ObjectIdentifier("1.3.6.1.4.1.1991.1.1.3.3.5.1.1");
    }
}
