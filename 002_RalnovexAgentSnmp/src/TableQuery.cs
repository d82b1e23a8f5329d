using Ralnovex.Agent.Snmp.MIB;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Snmp {
    public abstract class TableQuery {
        /// <summary>
        /// This is the default number of rows per batch when the caller gives none.
        /// </summary>
        public const int DefaultBatchSize = 8;
        /// <summary>
        /// Zero means no row limit. Any other value below 1 is rejected.
        /// </summary>
        public const int InfiniteRows = 0;

        protected TableQuery(int batchSize, int maxRows, IManager manager, RequestContext context) {
            if (batchSize < 1) {
                throw new ArgumentOutOfRangeException(nameof(batchSize), batchSize, "The batchSize must be at least 1.");
            }

            if (maxRows < 1 && maxRows != InfiniteRows) {
                throw new ArgumentOutOfRangeException(nameof(maxRows), maxRows, "maxRows must be at least 1.");
            }

            if (manager == null) {
                throw new ArgumentNullException(nameof(manager));
            }

            if (context == null) {
                throw new ArgumentNullException(nameof(context));
            }

            BatchSize = batchSize;
            MaxRows = maxRows;
            Manager = manager;
            Context = context;
        }

        protected int BatchSize { get; private set; }
        protected RequestContext Context { get; private set; }
        protected IManager Manager { get; private set; }
        protected int MaxRows { get; private set; }

        /// <summary>
        /// Splits the items into consecutive groups of at most the given size. For example, 10
        /// items with size 4 give groups of 4, 4 and 2.
        /// </summary>
        protected static IEnumerable<IGrouping<int, TItem>> Partition<TItem>(IEnumerable<TItem> items, int size) {
            return items.Select((i, index) => new { i, index })
                        .GroupBy(group => group.index / size, element => element.i);
        }
    }

    public abstract class TableQuery<T> : TableQuery where T : new() {
        protected TableQuery(int batchSize, int maxRows, IManager manager, RequestContext context, TableMapper<T> mapper) : base(batchSize, maxRows, manager, context) {
            if (mapper == null) {
                throw new ArgumentNullException(nameof(mapper));
            }

            Mapper = mapper;
        }

        protected TableMapper<T> Mapper { get; private set; }

        /// <summary>
        /// Creates a new table query instance.
        /// </summary>
        /// <param name="manager">The SNMP manager to use for queries.</param>
        /// <param name="context">The query context.</param>
        /// <param name="method">The query method to use. Not used if the query is SNMPv1.</param>
        /// <param name="batchSize">The number of rows to retrieve per batch (default = 8). Only used for v2 and v3 queries. </param>
        /// <param name="maxRows">The maximum number of rows to retrieve (default = 0 = unlimited). Only used for v2 and v3 queries.</param>
        /// <param name="indexConverter">The index converter to use when mapping the table result. If <c>null,</c> the
        /// default implementation, <see cref="TableIndexConverter"/>, will be used.</param>
        /// <returns>A new table query instance.</returns>
        public static TableQuery<T> Create(IManager manager, RequestContext context, TableQueryMethod method = TableQueryMethod.GetBulkColumns, int batchSize = DefaultBatchSize, int maxRows = TableQuery.InfiniteRows, ITableIndexConverter indexConverter = null) {
            var mapper = TableMapperFactory.Instance.Create<T>(indexConverter);
            // SNMPv1 has no GetBulk, so the chosen method is ignored and GetNext is always used.
            if (context.Binding.Version == 1) {
                return new GetNextTableQuery<T>(batchSize, maxRows, manager, context, mapper);
            }

            switch (method) {
                case TableQueryMethod.GetNext:
                    return new GetNextTableQuery<T>(batchSize, maxRows, manager, context, mapper);
                case TableQueryMethod.GetBulkColumns:
                    return new BulkColumnsTableQuery<T>(batchSize, maxRows, manager, context, mapper);
                case TableQueryMethod.GetBulkWalk:
                    return new BulkWalkTableQuery<T>(batchSize, maxRows, manager, context, mapper);
                default:
                    throw new InvalidEnumArgumentException(nameof(method), (int)method, typeof(TableQueryMethod));
            }
        }

        /// <summary>
        /// Determines whether the MIB for the current instance exists by querying for the first table row.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token used to cancel the request.</param>
        /// <returns><c>True</c> if the first row exists on the agent, otherwise <c>false</c>.</returns>
        public async Task<bool> ExistsAsync(CancellationToken cancellationToken) {
            // Any failure, including a timeout or a protocol error, is reported as false rather
            // than thrown.
            try {
                var oid = new ObjectIdentifier(Mapper.Table.Oid);
                var requestVariable = new Variable(oid);
                var message = await Manager.GetNextAsync(new[] { requestVariable }, Context, cancellationToken);
                var variable = message.Variables().FirstOrDefault();
                if (variable == null) {
                    return false;
                }

                var typeCode = variable.Data.TypeCode;
                if (typeCode == SnmpType.NoSuchInstance || typeCode == SnmpType.NoSuchObject) {
                    return false;
                }

                // GetNext returns the next object after the table, so a table that is empty or
                // missing shows up as an OID outside the table's subtree.
                return variable.Id.IsDescendantOf(requestVariable.Id);
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// Gets all rows of the MIB table.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token used to cancel the request.</param>
        /// <returns>All rows of the table.</returns>
        public async Task<IList<T>> GetTableAsync(CancellationToken cancellationToken) {
            var tableVariables = new List<Variable>();
            var requestVariables = GetFirstRequestVariables();
            while (requestVariables.Count > 0) {
                var variables = await QueryAsync(requestVariables, cancellationToken);
                // If the agent has MIBs with more rows than partition size, the response will be incomplete and may either query a different column or start querying outside of the table.
                // Therefore, we discard unfinished entries so the query can continue at the last finished entry.
                var remainder = variables.Count % requestVariables.Count;
                var remainderIndex = variables.Count - remainder;
                variables.RemoveRange(remainderIndex, remainder);
                tableVariables.AddRange(variables);
                // The requested OIDs are recorded before the request is advanced, so that a lack
                // of progress can be detected.
                var requestOids = requestVariables.Select(v => v.Id).ToArray();
                requestVariables = GetNextRequestVariables(variables);
                var outOfRange = requestVariables.Select(v => v.Id).ToArray();
                // When the next request equals the last one, no progress was made, and the loop
                // stops instead of repeating the same query.
                if (requestOids.SequenceEqual(outOfRange)) {
                    break;
                }
                // Counting rows only when there is a limit avoids the cost on unlimited reads.
                if (MaxRows != TableQuery.InfiniteRows) {
                    var rowCount = CountRows(tableVariables);
                    if (rowCount >= MaxRows) {
                        break;
                    }
                }
            }

            var values = Map(tableVariables);
            // The last batch can go past MaxRows, so the result is trimmed here.
            if (MaxRows != InfiniteRows) {
                values = values.Take(MaxRows).ToList();
            }

            return values;
        }

        protected abstract int CountRows(List<Variable> variables);
        protected abstract List<Variable> GetFirstRequestVariables();
        protected abstract List<Variable> GetNextRequestVariables(List<Variable> variables);
        protected abstract Task<List<Variable>> QueryAsync(List<Variable> variables, CancellationToken cancellationToken);

        private IList<T> Map(IEnumerable<Variable> variables) {
            // Values are grouped by row index, so all columns of one row map onto one record. The
            // order of rows in the result follows the order in which each index first appeared.
            var dictionary = variables.GroupBy(value => Mapper.Selector.GetIndexString(value), value => value)
                                      .ToDictionary(grouping => grouping.Key, grouping => grouping.ToList());
            var objects = dictionary.Select(entry => Mapper.Map(entry.Value)).ToList();
            return objects;
        }
    }
}
