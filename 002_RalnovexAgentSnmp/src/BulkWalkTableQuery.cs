/*
 * Reads a whole table by walking its subtree with GETBULK. The first request starts at the table
 * OID, and each later request starts at the last variable received. Only variables under the table
 * OID are returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace Ralnovex.Agent.Snmp;

internal sealed class BulkWalkTableQuery<T>(
    int batchSize,
    int maxRows,
    IManager manager,
    RequestContext context,
    TableMapper<T> mapper)
    : TableQuery<T>(batchSize, maxRows, manager, context, mapper)
    where T : new()
{
    protected override int CountRows(List<Variable> variables)
    {
        return 0;
    }

    protected override List<Variable> GetFirstRequestVariables()
    {
        var tableOid = new ObjectIdentifier(Mapper.Table.Oid);

        return [new Variable(tableOid)];
    }

    protected override List<Variable> GetNextRequestVariables(List<Variable> variables)
    {
        if (variables.Count == 0)
        {
            return [];
        }

        var variable = variables.Last();
        var tableOid = new ObjectIdentifier(Mapper.Table.Oid);
        // Once the last returned variable has left the table subtree, no further request variables
        // are produced.
        if (!variable.Id.IsDescendantOf(tableOid))
        {
            return [];
        }
        
        return [variable];
    }

    protected override async Task<List<Variable>> QueryAsync(List<Variable> variables,
        CancellationToken cancellationToken)
    {
        var root = new ObjectIdentifier(Mapper.Table.Oid);
        
        // With zero non-repeaters, every requested variable is repeated up to BatchSize times.
        var result = await Manager.GetBulkAsync(variables, 0, BatchSize,
            Context, cancellationToken);
        // A batch that crosses the end of the table keeps only its in-table part.
        return result.Variables()
            .Where(variable => variable.Id.IsDescendantOf(root))
            .ToList();
    }
}
