using System.Collections.Generic;
using System.Linq;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;
using Ralnovex.Agent.Snmp.MIB.iso.org.dod.internet.mgmt.mib2.interfaces;

namespace Ralnovex.Agent.Modules.TechTest.Queries.DrayTek
{
    internal sealed class DrayTekNetworkInterfaceQuery : NetworkInterfaceQuery
    {
        public DrayTekNetworkInterfaceQuery(TechTestRequest request, RequestContext context, IManager manager, ITableIndexConverter indexConverter)
            : base(request, context, manager, indexConverter)
        {
        }

        // The logic here is so that the interfaces are uniquified, by checking
        // each one's description and if it's the same as some other one, appending
        // the interface index to the end of the description
        protected override IList<InterfaceEntry> Transform(IList<InterfaceEntry> entries)
        {
            var unique = new List<InterfaceEntry>();
            foreach (var entry in entries)
            {
                // Entries are copied, so the caller's list is left unchanged.
                var copy = new InterfaceEntry
                {
                    AdminStatus = entry.AdminStatus,
                    Description = entry.Description,
                    Index = entry.Index,
                    OperationalStatus = entry.OperationalStatus,
                    Speed = entry.Speed,
                    Type = entry.Type,
                };

                // Duplicates are counted against the original descriptions, so every member of a
                // duplicate group gets its index, not only the later ones. Two "LAN" entries with
                // indexes 3 and 4 become "LAN [3]" and "LAN [4]". This scans the whole list once
                // per entry.
                int count = entries.Count(interfaceEntry => interfaceEntry.Description == entry.Description);
                if (count > 1)
                {
                    copy.Description = string.Format("{0} [{1}]", copy.Description, copy.Index);
                }

                unique.Add(copy);
            }

            return unique;
        }
    }
}
