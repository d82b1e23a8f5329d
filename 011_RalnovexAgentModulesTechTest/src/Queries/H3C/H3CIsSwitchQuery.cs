/*
 * Treats an H3C device as a switch when the base query's IsInterfaceNamedSwitch check succeeds
 * with a pattern for slot/port style Ethernet names, returning the answer as a completed task.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;

namespace Ralnovex.Agent.Modules.TechTest.Queries.H3C
{
    internal sealed class H3CIsSwitchQuery : IsSwitchQuery
    {
        internal H3CIsSwitchQuery(IEnumerable<NetworkInterface> interfaces, RequestContext context, IManager manager)
            : base(interfaces, context, manager)
        {
        }

        public override Task<bool> ExecuteAsync(CancellationToken cancellationToken)
        {
            bool isSwitch = IsInterfaceNamedSwitch(h3CSwitchRegex);
            return Task.FromResult(isSwitch);
        }

        /// <summary>
        /// Case-insensitive and unanchored: 'GigabitEthernet1/0/1' matches through 'Ethernet'
        /// followed later by '1/0'.
        /// </summary>
        private static readonly Regex h3CSwitchRegex = new Regex(@"ethernet.*\d\s?/\s?\d", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }
}
