/*
 * Classes a Juniper device as a switch exactly when the base query's IsFeatureSupportedAsync
 * reports the fixed switchOid identifier as supported; the interface list passed to the
 * constructor is not consulted here and nothing is logged.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;
using Lextm.SharpSnmpLib;

namespace Ralnovex.Agent.Modules.TechTest.Queries.Juniper
{
    internal sealed class JuniperIsSwitchQuery : IsSwitchQuery
    {
        public JuniperIsSwitchQuery(IEnumerable<NetworkInterface> interfaces, RequestContext context, IManager manager)
            : base(interfaces, context, manager)
        {
        }

        public override async Task<bool> ExecuteAsync(CancellationToken cancellationToken)
        {
            bool result = await IsFeatureSupportedAsync(switchOid, cancellationToken);

            return result;
        }

        private static readonly ObjectIdentifier switchOid = new ObjectIdentifier("1.3.6.1.4.1.2636.3.3.2");
    }
}
