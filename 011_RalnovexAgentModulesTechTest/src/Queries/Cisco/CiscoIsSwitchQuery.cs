/*
 * Decides whether a Cisco device is a switch from three signals checked in order: the Catalyst
 * 2900 MIB, the stack MIB, and finally interface names. The first positive signal returns true at
 * once. This skips the remaining SNMP probes, and the name check needs no network call.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Lextm.SharpSnmpLib;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;

namespace Ralnovex.Agent.Modules.TechTest.Queries.Cisco
{
    internal sealed class CiscoIsSwitchQuery : IsSwitchQuery
    {
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Unanchored and case-insensitive, so it matches text such as "GigabitEthernet0/1" or
        /// "FastEthernet 1 / 0" anywhere in a name. The "t?" also accepts "Etherne0/1".
        /// </summary>
        private static readonly Regex ciscoSwitchRegex = new Regex(@"(GigabitEthernet?|FastEthernet?|Ethernet?)\d\s?/\s?\d", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly ObjectIdentifier ciscoC2900Mib = new ObjectIdentifier("1.3.6.1.4.1.9.9.87.1.4.1.1.4");
        private static readonly ObjectIdentifier ciscoStackMib = new ObjectIdentifier("1.3.6.1.4.1.9.5.1.4.1.1.5");

        internal CiscoIsSwitchQuery(IEnumerable<NetworkInterface> interfaces, RequestContext context, IManager manager)
            : base(interfaces, context, manager)
        {
        }

        public async override Task<bool> ExecuteAsync(CancellationToken cancellationToken)
        {
            bool c2900MibPresent = await IsFeatureSupportedAsync(ciscoC2900Mib, cancellationToken);
            if (c2900MibPresent)
            {
                log.InfoFormat("[{0}] IsSwitch: true (Cisco 2900 Catalyst MIB present)", Context.Binding.EndPoint);
                return true;
            }

            bool stackMibPresent = await IsFeatureSupportedAsync(ciscoStackMib, cancellationToken);
            if (stackMibPresent)
            {
                log.InfoFormat("[{0}] IsSwitch: true (Cisco Stack MIB present)", Context.Binding.EndPoint);
                return true;
            }

            // The interface list given to the constructor is used here, and this branch writes no
            // log line of its own.
            bool switchInterface = IsInterfaceNamedSwitch(ciscoSwitchRegex);
            if (switchInterface)
            {
                return true;
            }

            log.InfoFormat("[{0}] IsSwitch: false", Context.Binding.EndPoint);
            return false;
        }
    }
}
