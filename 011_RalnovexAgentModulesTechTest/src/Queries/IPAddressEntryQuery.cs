/*
 * Fetches a device's IP address table over SNMP and copies each row into contract IPAddressEntry
 * objects. The factory chooses how the table is walked from the vendor's enterprise number, and
 * the query keeps that method for ExecuteAsync.
 */
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;
using Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.mgmt.mib2.ip;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Modules.TechTest.Queries
{
    internal class IPAddressEntryQuery : SnmpQuery<List<IPAddressEntry>>
    {
        private readonly TableQueryMethod method;

        protected IPAddressEntryQuery(TableQueryMethod method, RequestContext context, IManager manager)
            : base(context, manager)
        {
            // Rejects numbers cast to TableQueryMethod that are not defined members, so an unknown
            // method fails at construction rather than during the walk.
            if (!Enum.IsDefined(typeof (TableQueryMethod), method))
                throw new InvalidEnumArgumentException("method", (int) method, typeof (TableQueryMethod));

            this.method = method;
        }

        public static IPAddressEntryQuery Create(EnterpriseNumber enterpriseNumber, RequestContext context, IManager manager)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (manager == null)
                throw new ArgumentNullException("manager");

            // Aruba devices are walked with GetNext and MikroTik with GetNonRepeaters; every other
            // vendor, including unknown ones, uses Auto.
            switch(enterpriseNumber)
            {
                case EnterpriseNumber.ArubaNetworks:
                    return new IPAddressEntryQuery(TableQueryMethod.GetNext, context, manager);
                case EnterpriseNumber.MikroTik:
                    return new IPAddressEntryQuery(TableQueryMethod.GetNonRepeaters, context, manager);
                default:
                    return new IPAddressEntryQuery(TableQueryMethod.Auto, context, manager);
            }
        }

        public override async Task<List<IPAddressEntry>> ExecuteAsync(CancellationToken cancellationToken)
        {
            // A new table query is built on each execution with the stored method. The result
            // holds only the four copied columns, and an empty table gives an empty list.
            var query = TableQuery<IPAddrEntry>.Create(Manager, Context, method, 8);
            var table = await query.GetTableAsync(cancellationToken);

            var query_result = table.Select(row => new IPAddressEntry
            {
                Address = row.Address,
                Index = row.Index,
                InterfaceIndex = row.InterfaceIndex,
                SubnetMask = row.SubnetMask,
            }).ToList();
            
            return query_result;
        }
    }
}
