/*
 * Runs a tech test against one SNMP device and fills a single TechTestResponse step by step,
 * awaiting each query before starting the next. A check on v2 bindings runs first and can abort
 * the whole test with a TimeoutException. After that, system information is read, and its
 * enterprise number picks the vendor-specific factories for the interface query and the optional
 * address and gateway queries. A Full test adds access points, IPSLA data and switch detection.
 * Error responses carry the request and DNS status instead of results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Snmp;
using Ralnovex.Common.Utils;
using log4net;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using RtvContractsIs = Ralnovex.Agent.Modules.WiFi.Contracts.RealTimeVisibility;

namespace Ralnovex.Agent.Modules.TechTest.Queries
{
    /// <summary>
    /// A query for querying the specified TechTest parameters.
    /// </summary>
    internal sealed class TechTestRequestQuery : SnmpRequestQuery
    {
        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>The log.</value>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Initializes a new instance of the <see cref="TechTestRequestQuery"/> class.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="contextFactory">The context factory.</param>
        /// <param name="manager">The manager.</param>
        public TechTestRequestQuery(
            TechTestRequest request,
            IRequestContextFactory contextFactory,
            IManager manager)
            : base(request, contextFactory, manager)
        {
        }

        /// <summary>
        /// Creates the error response.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <returns></returns>
        protected override SnmpResponse CreateErrorResponse(string error, DnsStatus dnsStatus = 0)
        {
            // dnsStatus defaults to 0 when the caller gives none, and the response echoes the
            // request.
            return new TechTestResponse { DnsStatus = dnsStatus, Error = error, Request = (TechTestRequest)Request };
        }

        /// <summary>
        /// Queries the system according to the specified request.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="bindings">The bindings.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// A task that when complete has the response.
        /// </returns>
        protected override async Task<SnmpResponse> ExecuteAsync(RequestContext context, IList<Binding> bindings, CancellationToken cancellationToken)
        {
            // The constructor only accepts a TechTestRequest, so this cast of the base-held
            // request holds.
            var request = (TechTestRequest)Request;
            var response = new TechTestResponse { Request = request };

            LogRequest(request);

            // If this throws, none of the queries below run and no partial response is returned.
            await ThrowOnVersionDowngradeRequiredAsync(context, bindings, cancellationToken);

            var systemInformationQuery = SystemInformationQuery.Create(context, Manager);
            response.SystemInformation = await systemInformationQuery.ExecuteAsync(cancellationToken);

            // Every factory below switches on this value, so system information must be fetched
            // first.
            var enterpriseNumber = response.SystemInformation.EnterpriseNumber;
            var networkInterfaceQuery = NetworkInterfaceQuery.Create(enterpriseNumber, request, context, Manager);
            response.Interfaces = await networkInterfaceQuery.ExecuteAsync(cancellationToken);

            // MikroTik devices skip the address lookup even when it is requested, so their
            // interfaces keep whatever IPAddresses the interface query left.
            if (request.IncludeInterfaceAddresses && enterpriseNumber != EnterpriseNumber.MikroTik)
            {
                var ipAddresses = IPAddressEntryQuery.Create(enterpriseNumber, context, Manager);
                var addresses = await ipAddresses.ExecuteAsync(cancellationToken);
                PopulateAddresses(response.Interfaces, addresses);
            }

            // Gateway failures do not fail the test: the exception is logged at debug level and an
            // empty string is stored. Ubiquiti devices get the empty string without any query
            // being sent.
            if (request.IncludeGatewayAddress)
            {
                if (enterpriseNumber != EnterpriseNumber.Ubiquiti)
                {
                    try
                    {
                        var gatewayQuery = DefaultGatewayQuery.Create(enterpriseNumber, context, Manager);
                        var gateway = await gatewayQuery.ExecuteAsync(cancellationToken);
                        response.DefaultGateway = gateway;
                    }
                    catch (Exception ex)
                    {
                        log.Debug("Could not query default gateway: " + ex);
                        response.DefaultGateway = string.Empty;
                    }
                }
                else
                {
                    response.DefaultGateway = string.Empty;
                }
            }

            // For other test types, AccessPoints, IpslaInformation and IsSwitch keep their default
            // values. WapQuery's default branch returns null for vendors without a specific
            // subclass.
            if (request.TestType == TechTestType.Full)
            {
                var wapQuery = WapQuery.Create(enterpriseNumber, false, context, Manager);
                response.AccessPoints = await wapQuery.ExecuteAsync(cancellationToken);

                var ipslaQuery = IpslaQuery.Create(enterpriseNumber, request, bindings, context, Manager);
                response.IpslaInformation = await ipslaQuery.ExecuteAsync(cancellationToken);

                // Takes the interfaces fetched above, so it must run after the interface query.
                var isSwitchQuery = IsSwitchQuery.Create(enterpriseNumber, response.Interfaces, context, Manager);
                response.IsSwitch = await isSwitchQuery.ExecuteAsync(cancellationToken);
            }

            return response;
        }

        /// <summary>
        /// Logs the request.
        /// </summary>
        /// <param name="request">The request.</param>
        private static void LogRequest(TechTestRequest request)
        {
            // The guard skips formatting every property when debug is off. Community strings are
            // logged only as "(none)" or "(set)", never as their values.
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Address: {0}", request.Address);
                log.DebugFormat("AgentName: {0}", request.AgentName.Name);
                log.DebugFormat("IncludeGatewayAddress: {0}", request.IncludeGatewayAddress);
                log.DebugFormat("IncludeInterfaceAddresses: {0}", request.IncludeInterfaceAddresses);
                log.DebugFormat("IncludePhysicalInterfaces: {0}", request.IncludePhysicalInterfaces);
                log.DebugFormat("IncludeVirtualInterfaces: {0}", request.IncludeVirtualInterfaces);
                log.DebugFormat("IsWatch: {0}", request.IsWatch);
                log.DebugFormat("MaxInterfaces: {0}", request.MaxInterfaces);
                log.DebugFormat("Port: {0}", request.Port);
                log.DebugFormat("PreferredSnmpVersion: {0}", request.PreferredSnmpVersion);
                log.DebugFormat("ReadCommunityString: {0}", string.IsNullOrEmpty(request.ReadCommunityString) ? "(none)" : "(set)");
                log.DebugFormat("SnmpRetries: {0}", request.SnmpRetries);
                log.DebugFormat("SnmpTimeout: {0}", request.SnmpTimeout);
                log.DebugFormat("StageItemId: {0}", request.StageItemId);
                log.DebugFormat("TestType: {0}", request.TestType);
                log.DebugFormat("Timeout: {0}", request.Timeout);
                log.DebugFormat("WriteCommunityString: {0}", string.IsNullOrEmpty(request.WriteCommunityString) ? "(none)" : "(set)");
                log.DebugFormat("Read Security: {0}", request.ReadSecurity);
                log.DebugFormat("Write Security: {0}", request.WriteSecurity);
            }
        }

        /// <summary>
        /// Populates the addresses.
        /// </summary>
        /// <param name="interfaces">The interfaces.</param>
        /// <param name="addresses">The addresses.</param>
        private static void PopulateAddresses(IEnumerable<NetworkInterface> interfaces, IEnumerable<IPAddressEntry> addresses)
        {
            // Groups entries by interface index. For example, entries with indices 2, 2 and 5 give
            // {2: [a, b], 5: [c]}. Entries whose index matches no interface are dropped.
            var interfaceLookup = addresses.GroupBy(x => x.InterfaceIndex).ToDictionary(group => group.Key, group => group.ToList());

            foreach (var @interface in interfaces)
            {
                // An interface with no entries, such as index 3 in the example above, gets a new
                // empty list rather than null.
                @interface.IPAddresses = interfaceLookup.TryGetValue(@interface.Index, out var entries) ? entries : new List<IPAddressEntry>();
            }
        }

        /// <summary>
        /// Checks if SNMPv1 downgrade required.
        /// When detected, a timeout exception is thrown.
        /// </summary>
        private async Task ThrowOnVersionDowngradeRequiredAsync(RequestContext context, IList<Binding> bindings, CancellationToken cancellationToken)
        {
            // Only version 2 bindings are probed; any other version returns at once.
            if (context.Binding.Version == 2)
            {
                var attempt = 0;
                // Makes SnmpRetries + 1 rounds, so SnmpRetries 2 gives 3. Each round's RetryPolicy
                // has zero retries and the request timeout, so this loop does all the retrying.
                while (attempt < Request.SnmpRetries + 1)
                {
                    var retryPolicy = new RetryPolicy(0, Request.SnmpTimeout);
                    var v1Context = await ContextFactory.CreateAsync(bindings, 1, context.Binding.AccessMode, retryPolicy, cancellationToken);
                    var context2 = await ContextFactory.CreateAsync(bindings, 2, context.Binding.AccessMode, retryPolicy, cancellationToken);
                    // The same get of sysObjectID.0 is sent over both a v1 and a v2 context at
                    // once, and the first usable answer decides the round.
                    var v1Query = new[] { new Variable(SystemInformationQuery.SysObjectId.Append(0)) };
                    var completionSource = new TaskCompletionSource<EnterpriseNumber>();
                    var task1 = Manager.GetAsync(v1Query, v1Context, cancellationToken);
                    var task2 = Manager.GetAsync(v1Query, context2, cancellationToken);
                    var tasks = new List<Task<ISnmpMessage>> { task1, task2 };
                    var tasksLeft = tasks.Count;

                    // A continuation that runs for each get. A parsed answer completes the source,
                    // and TrySetResult lets only the first one win. A parse failure or a failed
                    // get decrements the shared counter atomically, and only the last failure
                    // faults the source.
                    async Task OnParentTask(Task<ISnmpMessage> parentTask)
                    {
                        if (parentTask.Status == TaskStatus.RanToCompletion)
                        {
                            try
                            {
                                var response = await parentTask;
                                var variables = response.Variables();
                                // Numerical index 6 is the arc after the 1.3.6.1.4.1 enterprise
                                // prefix. For example, 1.3.6.1.4.1.9.1.5 yields 9.
                                var enterpriseNumber = (EnterpriseNumber)variables[0].Data.ToObjectIdentifier().ToNumerical()[6];
                                completionSource.TrySetResult(enterpriseNumber);
                            }
                            catch (Exception ex)
                            {
                                if (Interlocked.Decrement(ref tasksLeft) == 0)
                                {
                                    completionSource.TrySetException(ex);
                                }
                            }
                        }
                        else
                        {
                            // The IsCompleted check keeps a late failure from overwriting a result
                            // that already won. The exceptions of the faulted gets are flattened
                            // into one aggregate.
                            if (Interlocked.Decrement(ref tasksLeft) == 0 && !completionSource.Task.IsCompleted)
                            {
                                completionSource.SetException(tasks.
                                    Where(t => t.Exception != null).
                                    SelectMany(t => t.Exception.InnerExceptions));
                            }
                        }
                    }

                    foreach (var task in tasks)
                    {
                        // Passing the token means a cancelled token can stop continuations from
                        // being scheduled. The registration below covers that case so the await
                        // cannot hang.
                        task.ContinueWith(OnParentTask, cancellationToken);
                    }

                    try
                    {
                        // Cancelling the token cancels the completion source, and the registration
                        // is disposed once the await ends.
                        using (cancellationToken.Register(() => completionSource.TrySetCanceled()))
                        {
                            await completionSource.Task;
                        }
                    }
                    catch
                    {
                        // Any failure of the round is swallowed unless cancellation was requested,
                        // in which case OperationCanceledException propagates.
                        cancellationToken.ThrowIfCancellationRequested();
                    }

                    // A Ubiquiti answer aborts the test with a TimeoutException.
                    if (completionSource.Task.Status == TaskStatus.RanToCompletion &&
                        completionSource.Task.Result == EnterpriseNumber.Ubiquiti)
                    {
                        throw new TimeoutException();
                    }

                    // Any other vendor's answer ends the check and the test continues.
                    if (completionSource.Task.Status == TaskStatus.RanToCompletion)
                    {
                        return;
                    }

                    // A round in which both gets failed moves to the next attempt. If every
                    // attempt fails, the method returns normally and the test proceeds.
                    ++attempt;
                }
            }
        }
    }
}
