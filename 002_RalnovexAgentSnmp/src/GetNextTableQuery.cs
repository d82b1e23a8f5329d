/*
 * Reads a table one row per round trip with GETNEXT. The first request names every mapped column.
 * Each later request appends the last row's index to every column OID, so the agent returns the
 * following row. A response is accepted only while its first variable stays under the first
 * column.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace Ralnovex.Agent.Snmp;

internal sealed class GetNextTableQuery<T>(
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
        return variables.Count / Mapper.Variables.Count;
    }

    protected override List<Variable> GetFirstRequestVariables()
    {
        return [..Mapper.Variables];
    }

    protected override List<Variable> GetNextRequestVariables(List<Variable> variables)
    {
      if (variables.Count == 0)
      {
         return [];
      }

      // Request the next chunk of rows
      var lastIndex = Mapper.Selector.GetIndex(variables.Last());
      
      // If we receive a partially completed/incomplete response, we should not request further data.
      // This should prevent a hang when the device doesn't return enough data
      var lastRowSize = variables.Count;
      // The whole response size is compared with the column count. For example, with 3 mapped
      // columns and 2 variables returned, no next request is built.
      if (lastRowSize != Mapper.Variables.Count)
      {
          return [];
      }

      // For a row index i, each column OID C becomes C.i, and the GETNEXT successor of C.i is the
      // next row's cell in that column.
      return Mapper.Variables
          .Select(variable => new Variable(variable.Id.Append(lastIndex)))
          .ToList();
    }

    protected override async Task<List<Variable>> QueryAsync(List<Variable> variables, CancellationToken cancellationToken)
    {
      var v2pdu = await Manager.GetNextAsync(variables,
         Context,
         cancellationToken);
      var v2response = v2pdu.Variables();
      if (v2response.Count == 0)
      {
         return [];
      }

      // An empty response, or one whose first variable has left the first column, yields an empty
      // list.
      return v2response.First().Id.IsDescendantOf(Mapper.Variables.First().Id)
          ? [..v2response]
          : [];
    }
}
