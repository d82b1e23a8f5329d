/*
 * Agent module that receives tech test or WAP request messages, runs the matching SNMP query in
 * the background and routes the response back to the sender's gateway. Handle decodes the message
 * synchronously, hands the work to Task.Run and returns at once. Initialize must store the module
 * context before any background work reaches the reply step. The manager and context factory are
 * created once and shared by every request.
 */
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Framework.Modules.Messages;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Modules.TechTest.Contracts;
using Ralnovex.Agent.Modules.TechTest.Queries;
using Ralnovex.Agent.Snmp;
using log4net;
using System;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Modules.TechTest
{
    public sealed class TechTestModule : IAgentModule, IMessageHandler
    {
        public TechTestModule()
        {
            // The manager and the context factory receive the same SnmpProxySupport instance.
            var snmpProxySupport = new SnmpProxySupport();
            manager = new Manager(snmpProxySupport);
            contextFactory = new RequestContextFactory(snmpProxySupport);
        }

        internal TechTestModule(IRequestContextFactory contextFactory, IManager manager)
        {
            if (contextFactory == null)
                throw new ArgumentNullException("contextFactory");

            if (manager == null)
                throw new ArgumentNullException("manager");

            this.contextFactory = contextFactory;
            this.manager = manager;
        }

        public void Handle(IMessageEnvelope message, CancellationToken cancellationToken)
        {
            // Determine the kind of request
            SnmpRequest request;

            if (MessageEnvelopeFactory.Default.HasContentType<TechTestRequest>(message))
            {
                request = MessageEnvelopeFactory.Default.ReadContentAs<TechTestRequest>(message);
            }
            else if (MessageEnvelopeFactory.Default.HasContentType<WapRequest>(message))
            {
                request = MessageEnvelopeFactory.Default.ReadContentAs<WapRequest>(message);
            }
            else
            {
                // An unknown content type fails synchronously in the caller, before any background
                // work starts.
                throw new ProtocolException("Unrecognised message type: " + message.Header.Destination);
            }

            // The task is not awaited, so Handle returns before the query finishes; if the token
            // is already cancelled, Task.Run does not start the work.
            Task.Run(async () =>
                {
                    try
                    {
                        var query = SnmpRequestQuery.Create(request, contextFactory, manager);
                        var response = await query.ExecuteAsync(cancellationToken);
                        response.Requestor = request.Requestor;

                        try
                        {
                            // The incoming envelope is disposed after its header has been read for
                            // the reply. The reply goes to the sender's host gateway, or to any
                            // gateway when the source is missing, and carries the request
                            // identifier as its correlation id.
                            using (message)
                            {
                                var type = response.GetType();
                                var output = MessageEnvelopeFactory.Default.CreateMessageEnvelope(response, type);
                                var gateway = message.Header.Source != null ? new GatewayName(message.Header.Source.HostName.Name) : GatewayName.Any;
                                output.Header.CorrelationIdentifier = message.Header.Identifier;
                                output.Header.Destination = AgentUri.CreateGatewayUri(gateway, moduleContext.ModuleName, type.Name);
                                // RouteAsync is not awaited, so a failure in the task it returns
                                // is not caught by the surrounding handler.
                                moduleContext.RouterManager.GetRouter(output).RouteAsync(output);
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Warn("Error sending tech test response:", ex);
                        }
                    }
                    catch (Exception e)
                    {
                        // Query failures are logged only at debug level, and no reply is sent.
                        log.Debug("Error running tech test:", e);
                    }
                }, cancellationToken);
        }

        public void Initialize(ModuleContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            moduleContext = context;
        }

        /// <summary>
        /// Returns at once; it does not wait for queries started by Handle.
        /// </summary>
        public void Wait()
        {
        }

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IManager manager;
        private readonly IRequestContextFactory contextFactory;
        private ModuleContext moduleContext;
    }
}
