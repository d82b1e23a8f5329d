/*
 * Class-only attribute that passes its OID string to the base attribute and adds settable MaxRows
 * and BatchSize values.
 */
using System;

namespace Ralnovex.Agent.Snmp
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class TableAttribute : OidAttribute
    {
        public TableAttribute(string oid)
            : base(oid)
        {
            // Both defaults apply unless set as named arguments: MaxRows starts at 0, BatchSize at
            // 8.
            MaxRows = 0;
            BatchSize = 8;
        }

        public int MaxRows { get; set; }
        public int BatchSize { get; set; }
    }
}
