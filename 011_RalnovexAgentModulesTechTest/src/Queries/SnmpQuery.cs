/*
 * Base for SNMP queries that require a request context and a manager. It offers probes that test
 * whether an OID or a mapped table exists on the device through a single GetNext request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Snmp;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

namespace Ralnovex.Agent.Modules.TechTest.Queries
{
    public abstract class SnmpQuery<T> : IQuery<T>
    {
        private readonly RequestContext context;

        private readonly IManager manager;

        protected SnmpQuery(RequestContext context, IManager manager)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (manager == null)
            {
                throw new ArgumentNullException(nameof(manager));
            }

            this.context = context;
            this.manager = manager;
        }

        protected RequestContext Context => this.context;

        protected IManager Manager => this.manager;

        public abstract Task<T> ExecuteAsync(CancellationToken cancellationToken);

        /// <summary>
        /// The feature counts as present only if the GetNext reply passes IsValidGetNextResponse.
        /// An SNMP ErrorException means unsupported, and other exceptions propagate.
        /// </summary>
        protected async Task<bool> IsFeatureSupportedAsync(ObjectIdentifier oid, CancellationToken cancellationToken)
        {
            try
            {
                var variables = new[] { new Variable(oid) };
                ISnmpMessage response = await this.Manager.GetNextAsync(variables, this.Context, cancellationToken);
                return IsValidGetNextResponse(variables, response.Variables());
            }
            catch (ErrorException)
            {
                return false;
            }
        }

        /// <summary>
        /// Resolves TTable's OID through the mapper factory and probes it. The table counts as
        /// present when GetNext on that OID lands inside it.
        /// </summary>
        protected Task<bool> IsTablePresentAsync<TTable>(CancellationToken cancellationToken) where TTable : new()
        {
            TableMapper<TTable> tableMapper = TableMapperFactory.Instance.Create<TTable>(null);
            var objectIdentifier = new ObjectIdentifier(tableMapper.Table.Oid);
            return IsFeatureSupportedAsync(objectIdentifier, cancellationToken);
        }

        /// <summary>
        /// GetNext answers with the next OID after the request, so if nothing exists under the
        /// requested OID the reply comes from elsewhere in the tree. Requiring each reply id to lie
        /// under its request id, such as a table OID answered by one of its entries, tells present
        /// from absent. A count mismatch, NoSuchObject or NoSuchInstance also fails.
        /// </summary>
        protected static bool IsValidGetNextResponse(IList<Variable> requestVariables, IList<Variable> responseVariables)
        {
            if (responseVariables.Count != requestVariables.Count)
            {
                return false;
            }

            if (responseVariables.Any(variable => variable.Data.TypeCode == SnmpType.NoSuchObject || variable.Data.TypeCode == SnmpType.NoSuchInstance))
            {
                return false;
            }

            for (var index = 0; index < responseVariables.Count; index++)
            {
                if (responseVariables[index].Id.IsDescendantOf(requestVariables[index].Id) == false)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
