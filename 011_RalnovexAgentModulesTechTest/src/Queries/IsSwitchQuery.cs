/*
 * Decides whether an SNMP device is a switch from its interface list. The factory returns a vendor
 * subclass for Cisco, HewlettPackard, Extreme, H3C, Juniper and RuckusFoundry. For any other
 * vendor it logs a false result at once and returns this class, which always answers false.
 * Subclasses can pass their own pattern to IsInterfaceNamedSwitch, which scans the stored
 * interfaces.
 */
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Modules.TechTest.Queries.Cisco;
using Ralnovex.Agent.Modules.TechTest.Queries.Extreme;
using Ralnovex.Agent.Modules.TechTest.Queries.H3C;
using Ralnovex.Agent.Modules.TechTest.Queries.HewlettPackard;
using Ralnovex.Agent.Modules.TechTest.Queries.Juniper;
using Ralnovex.Agent.Snmp;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Modules.TechTest.Queries
{
    internal class IsSwitchQuery : SnmpQuery<bool>
    {
        private readonly IEnumerable<NetworkInterface> interfaces;

        protected IsSwitchQuery(IEnumerable<NetworkInterface> interfaces, RequestContext context, IManager manager) 
            : base(context, manager)
        {
            // A null sequence is refused here; an empty sequence is allowed and simply gives zero
            // matches.
            if (interfaces == null)
                throw new ArgumentNullException("interfaces");

            this.interfaces = interfaces;
        }

        public static IsSwitchQuery Create(EnterpriseNumber enterpriseNumber, IEnumerable<NetworkInterface> interfaces, RequestContext context, IManager manager)
        {
            switch (enterpriseNumber)
            {
                case EnterpriseNumber.Cisco:
                    return new CiscoIsSwitchQuery(interfaces, context, manager);
                case EnterpriseNumber.HewlettPackard:
                    return new HewlettPackardIsSwitchQuery(interfaces, context, manager);
                case EnterpriseNumber.Extreme:
                    return new ExtremeIsSwitchQuery(interfaces, context, manager);
                case EnterpriseNumber.H3C:
                    return new H3CIsSwitchQuery(interfaces, context, manager);
                case EnterpriseNumber.Juniper:
                    return new JuniperIsSwitchQuery(interfaces, context, manager);
                case EnterpriseNumber.RuckusFoundry:
                    return new RuckusIsSwitchQuery(interfaces, context, manager);
                default:
                    // This base ExecuteAsync returns false without logging, so this line is the
                    // only log of that answer, written when the query is created.
                    log.InfoFormat("[{0}] IsSwitch: false", context.Binding.EndPoint);
                    return new IsSwitchQuery(interfaces, context, manager);
            }
        }

        public override Task<bool> ExecuteAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(false);
        }

        protected IEnumerable<NetworkInterface> Interfaces
        {
            get { return interfaces; }
        }

        /// <summary>
        /// Counts only EthernetCsmacd interfaces whose description matches the pattern. It returns
        /// true at the tenth match without scanning the rest; nine matches give false. The
        /// interface sequence is enumerated afresh on each call.
        /// </summary>
        protected bool IsInterfaceNamedSwitch(Regex regexToUse)
        {
            var count = 0;
            foreach (var networkInterface in Interfaces.Where(i => i.Type == InterfaceType.EthernetCsmacd))
            {
                if (regexToUse.IsMatch(networkInterface.Description))
                {
                    count++;
                    if (count >= 10)
                    {
                        // The description of the tenth matching interface is logged as the
                        // example.
                        if (log.IsInfoEnabled)
                            log.InfoFormat("[{0}] IsSwitch: true (10 interface descriptions look like switch interfaces); eg: {1}", Context.Binding.EndPoint, networkInterface.Description);

                        return true;
                    }
                }
            }

            return false;
        }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
