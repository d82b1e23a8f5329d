/*
 * Classes an HP device as a switch when the base query's IsFeatureSupportedAsync reports the fixed
 * stack object identifier as supported, logging the outcome against the device endpoint.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;
using log4net;
using Lextm.SharpSnmpLib;

namespace Ralnovex.Agent.Modules.TechTest.Queries.HewlettPackard
{
    internal sealed class HewlettPackardIsSwitchQuery : IsSwitchQuery
    {
        internal HewlettPackardIsSwitchQuery(IEnumerable<NetworkInterface> interfaces, RequestContext context, IManager manager)
            : base(interfaces, context, manager)
        {
        }

        public override async Task<bool> ExecuteAsync(CancellationToken cancellationToken)
        {
            bool isSwitch = await IsFeatureSupportedAsync(hpStackMib, cancellationToken);
            if (isSwitch)
            {
                log.InfoFormat("[{0}] IsSwitch: true (HP Switch Stack MIB present)", Context.Binding.EndPoint);
                return true;
            }

            // Any false answer from the probe lands here; both outcomes are logged at Info level
            // with the endpoint as prefix, so the log shows which check decided the result.
            log.InfoFormat("[{0}] IsSwitch: false", Context.Binding.EndPoint);
            return false;
        }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly ObjectIdentifier hpStackMib = new ObjectIdentifier("1.3.6.1.4.1.11.2.14.11.5.1.7.1.3.1.1.1");
    }
}
