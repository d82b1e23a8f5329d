/*
 * Reads one IP address from a device with a single SNMP GetNext on a fixed OID and returns it as
 * text, or null when the device reports an error or has no matching value.
 */
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Modules.TechTest.Queries
{
    internal class DefaultGatewayQuery : SnmpQuery<string>
    {
        protected DefaultGatewayQuery(RequestContext context, IManager manager)
            : base(context, manager)
        {
        }
        
        public static DefaultGatewayQuery Create(EnterpriseNumber enterpriseNumber, RequestContext context, IManager manager)
        {
            return new DefaultGatewayQuery(context, manager);
        }

        public override async Task<string> ExecuteAsync(CancellationToken cancellationToken)
        {
            var response = await Manager.GetNextAsync(new[] { new Variable(oid) }, Context, cancellationToken);
            var message = response as ResponseMessage;
            if (message == null || message.ErrorStatus != ErrorCode.NoError)
                return null;

            // GetNext returns the variable that follows the OID, which may lie outside its
            // subtree. The descendant check rejects that case, and the type check rejects any
            // value that is not an IPAddress.
            var variable = response.Variables().FirstOrDefault();
            if (variable == null || !variable.Id.IsDescendantOf(oid) || variable.Data.TypeCode != SnmpType.IPAddress)
                return null;

            return variable.Data.ToString();
        }

        private static readonly ObjectIdentifier oid = new ObjectIdentifier("1.3.6.1.2.1.4.24.4.1.4.0.0.0.0");
    }
}
