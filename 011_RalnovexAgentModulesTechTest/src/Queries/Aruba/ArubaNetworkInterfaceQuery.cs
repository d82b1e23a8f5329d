/*
 * Aruba variant of the network interface query: it passes null as the last base constructor
 * argument and reads its tables with TableQueryMethod.Get.
 */
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;

namespace Ralnovex.Agent.Modules.TechTest.Queries.Aruba
{
    internal sealed class ArubaNetworkInterfaceQuery : NetworkInterfaceQuery
    {
        internal ArubaNetworkInterfaceQuery(TechTestRequest request, RequestContext context, IManager manager)
            : base(request, context, manager, null)
        {
        }

        protected override TableQueryMethod Method { get { return TableQueryMethod.Get; } }
    }
}
