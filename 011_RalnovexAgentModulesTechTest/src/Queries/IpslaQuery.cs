/*
 * Base for vendor IPSLA probes. The factory returns a Cisco or Juniper subclass; other vendors get
 * this class, whose ExecuteAsync reports null. Subclasses read the stored request and bindings
 * through the protected properties. They check write access with CanCreateIpslaTest, which creates
 * a test entry over a read-write SNMP context and then deletes it, and report the outcome with
 * LogIpslaInformation.
 */
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Modules.TechTest.Queries.Cisco;
using Ralnovex.Agent.Modules.TechTest.Queries.Juniper;
using Ralnovex.Agent.Snmp;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Modules.TechTest.Queries
{
    internal class IpslaQuery : SnmpQuery<IpslaInformation>
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IList<Binding> bindings;
        private readonly TechTestRequest request;

        protected IpslaQuery(TechTestRequest request, IList<Binding> bindings, RequestContext context, IManager manager)
            : base(context, manager)
        {
            if (request == null)
                throw new ArgumentNullException("request");

            if (bindings == null)
                throw new ArgumentNullException("bindings");

            this.request = request;
            this.bindings = bindings;
        }

        public static IpslaQuery Create(EnterpriseNumber enterpriseNumber, TechTestRequest request, IList<Binding> bindings, RequestContext context, IManager manager)
        {
            switch(enterpriseNumber)
            {
                case EnterpriseNumber.Cisco:
                    return new CiscoIpslaQuery(request, bindings, context, manager);
                case EnterpriseNumber.Juniper:
                    return new JuniperIpslaQuery(request, bindings, context, manager);
            }

            return new IpslaQuery(request, bindings, context, manager);
        }

        public override Task<IpslaInformation> ExecuteAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult<IpslaInformation>(null);
        }

        protected IList<Binding> Bindings
        {
            get { return bindings; }
        }

        protected TechTestRequest Request
        {
            get { return request; }
        }

        /// <summary>
        /// Returns true only when the set response has as many variables as were sent and the
        /// variable at validationIndex echoes the written value. An index outside the list throws
        /// inside the try and so yields false.
        /// </summary>
        protected async Task<bool> CanCreateIpslaTest(IList<Variable> createVariables, IList<Variable> deleteVariables, int validationIndex, CancellationToken cancellationToken)
        {
            try
            {
                var contextFactory = new RequestContextFactory();
                var retry = new RetryPolicy(Request.SnmpRetries, Request.SnmpTimeout);
                // Write access needs its own context, built from the bindings for the request's
                // preferred version in read-write mode, with the request's retry count and
                // timeout.
                var writeContext = await contextFactory.CreateAsync(Bindings, request.PreferredSnmpVersion, Snmp.AccessMode.ReadWrite, retry, cancellationToken);
                var response = await Manager.SetAsync(createVariables, writeContext, cancellationToken);
                if (response.Pdu().Variables.Count != createVariables.Count || !response.Pdu().Variables[validationIndex].Data.Equals(createVariables[validationIndex].Data))
                    return false;

                // A delete that fails with ErrorException only logs a warning; the test entry was
                // still created, so the method still returns true.
                try
                {
                    await Manager.SetAsync(deleteVariables, writeContext, cancellationToken);
                }
                catch (ErrorException)
                {
                    log.WarnFormat("[{0}] IPSLA test could not be deleted.", writeContext.Binding.EndPoint);
                }

                return true;
            }
            catch (Exception e)
            {
                // Cancellation is rethrown as OperationCanceledException; every other failure is
                // logged at info level and reported as false.
                cancellationToken.ThrowIfCancellationRequested();
                log.InfoFormat("[{0}] Could not write IPSLA test: {1}", request.Address, e);
            }

            return false;
        }

        protected void LogIpslaInformation(IpslaInformation info)
        {
            // Logs against the endpoint of the read context held by the query, not the write
            // context; a null version prints as [None].
            if (log.IsInfoEnabled)
            {
                log.InfoFormat("[{0}] IPSLA Version: {1}", Context.Binding.EndPoint, info.Version ?? "[None]");
                log.InfoFormat("[{0}] IPSLA Capacity: {1}", Context.Binding.EndPoint, info.Capacity);
                log.InfoFormat("[{0}] IPSLA Can Write: {1}", Context.Binding.EndPoint, info.CanWrite);
            }
        }
    }
}
