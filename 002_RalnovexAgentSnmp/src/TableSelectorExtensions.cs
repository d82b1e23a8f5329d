/*
 * Joins a variable's index parts with dots, for example 1, 2 and 3 become "1.2.3". Variables with
 * equal strings belong to the same row.
 */
using System.Linq;

namespace Ralnovex.Agent.Snmp {
    internal static class TableSelectorExtensions {
        public static string GetIndexString(this ITableIndexSelector selector, Lextm.SharpSnmpLib.Variable variable) {
            var index = selector.GetIndex(variable);
            return string.Join(".", index.Select(i => i.ToString()));
        }
    }
}
