/*
 * Decides from the interface list alone, with no SNMP requests, whether an Extreme device is a
 * switch: it counts Fast Ethernet interfaces whose description names a numbered port and answers
 * true at the second one. Either outcome is logged with the device endpoint and returned as an
 * already completed task.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;
using log4net;

namespace Ralnovex.Agent.Modules.TechTest.Queries.Extreme
{
    internal sealed class ExtremeIsSwitchQuery : IsSwitchQuery
    {
        internal ExtremeIsSwitchQuery(IEnumerable<NetworkInterface> interfaces, RequestContext context, IManager manager)
            : base(interfaces, context, manager)
        {
        }

        public override Task<bool> ExecuteAsync(CancellationToken cancellationToken)
        {
            int numInterfaces = 0;
            foreach (var nic in Interfaces)
            {
                cancellationToken.ThrowIfCancellationRequested();

                if (nic.Type == InterfaceType.FastEther && extremeSwitchRegex.IsMatch(nic.Description))
                {
                    ++numInterfaces;
                    // Returning at two skips the rest of the scan; one matching interface alone
                    // gives false, and because the pattern is unanchored 'Uplink port 12' counts
                    // while 'PORT 3' does not.
                    if (numInterfaces == 2)
                    {
                        log.InfoFormat("[{0}] IsSwitch: true", Context.Binding.EndPoint);
                        return Task.FromResult(true);
                    }
                }
            }

            log.InfoFormat("[{0}] IsSwitch: false", Context.Binding.EndPoint);
            return Task.FromResult(false);
        }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly Regex extremeSwitchRegex = new Regex(@"[Pp]ort \d+", RegexOptions.Compiled);
    }
}
