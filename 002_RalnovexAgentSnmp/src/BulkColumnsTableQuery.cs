using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace Ralnovex.Agent.Snmp;

internal sealed class BulkColumnsTableQuery<T>(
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
        // Each returned row carries one variable per mapped column, so the count divides by the
        // column count.
        return variables.Count / Mapper.Variables.Count;
    }

    protected override List<Variable> GetFirstRequestVariables()
    {
        // The first request starts at the bare column OIDs, so the device returns the first row.
        return [..Mapper.Variables];
    }

    protected override List<Variable> GetNextRequestVariables(List<Variable> variables)
    {
        // An empty response ends the query.
        if (variables.Count == 0)
        {
            return [];
        }

        // Request the next chunk of rows
        var lastIndex = Mapper.Selector.GetIndex(variables.Last());

        // Appending the last row's index to each column OID makes the next bulk request continue
        // after that row.
        return Mapper.Variables
            .Select(variable => new Variable(variable.Id.Append(lastIndex)))
            .ToList();
    }

    protected override async Task<List<Variable>> QueryAsync(List<Variable> variables,
        CancellationToken cancellationToken)
    {
        // Zero non-repeaters means every column repeats up to BatchSize times.
        var result = await Manager.GetBulkAsync(variables, 0, BatchSize,
            Context, cancellationToken);
        // Groups the flat response into chunks of one variable per column.
        var variablesByRow = Partition(result.Variables(), Mapper.Variables.Count).ToDictionary(
                g => g.Key,
                g => g.ToList());

        // A chunk is kept only while it holds every column and its first variable is still under
        // the first column. Once the walk runs past that column, the rows are dropped; a chunk cut
        // short is requested again by the next query.
        var response = variablesByRow
            .Where(row => row.Value.Count == Mapper.Variables.Count
                && row.Value.First().Id.IsDescendantOf(Mapper.Variables.First().Id))
            .SelectMany(x => x.Value).ToList();

        return response;
    }
}
