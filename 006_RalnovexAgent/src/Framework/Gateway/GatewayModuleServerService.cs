/*
 * Bridges byte-array module requests into the agent's message routing. Each request is
 * deserialized with BinaryFormatter using the shared serialization binder, wrapped in an envelope
 * addressed to the named agent and the current module, and handed to the router chosen for that
 * envelope. SendAsync awaits the routed reply under a token linked to module cancellation and a
 * timeout, and returns the reply's raw content bytes. Post routes the envelope without waiting for
 * any reply.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Messaging;

namespace Ralnovex.Agent.Framework.Gateway
{
    public static class GatewayModuleServerService
    {
        public static async Task<byte[]> SendAsync(ModuleContext moduleContext, byte[] request, string agentName, TimeSpan timeout)
        {
            CancellationToken moduleCancellationToken = moduleContext.CancellationToken;
            using (var timeoutTokenSource = new CancellationTokenSource(timeout))
            using (CancellationTokenSource linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(moduleCancellationToken, timeoutTokenSource.Token))
            {
                try
                {
                    object requestObject = DeserializeObject(request);
                    IMessageEnvelope requestEnvelope = CreateEnvelope(moduleContext, requestObject, agentName);
                    IMessageEnvelope responseEnvelope = await moduleContext.RouterManager.GetRouter(requestEnvelope).Route(requestEnvelope, linkedTokenSource.Token);
                    return SerializeEnvelopeContent(responseEnvelope);
                }
                catch (OperationCanceledException)
                {
                    // Checks the timeout source to tell a timeout from module cancellation; if
                    // both have fired, the timeout message is reported.
                    if (timeoutTokenSource.IsCancellationRequested)
                    {
                        throw new FaultException("The request timed out.");
                    }
                    throw new FaultException("The request was cancelled.");
                }
            }
        }

        public static void Post(ModuleContext moduleContext, byte[] request, string agentName)
        {
            object requestObject = DeserializeObject(request);
            IMessageEnvelope requestEnvelope = CreateEnvelope(moduleContext, requestObject, agentName);
            // The routing task is not awaited, so Post returns before routing completes and
            // routing failures do not reach the caller.
            moduleContext.RouterManager.GetRouter(requestEnvelope).RouteAsync(requestEnvelope);
        }

        private static IMessageEnvelope CreateEnvelope(ModuleContext moduleContext, object requestObject, string agentName)
        {
            // The action is the request type's short name; a request object of class GetStatus
            // gives the action GetStatus.
            var destination = AgentUri.CreateAgentUri((AgentName) agentName, moduleContext.ModuleName, requestObject.GetType().Name);
            IMessageEnvelope requestEnvelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(requestObject);
            requestEnvelope.Header.Destination = destination;
            return requestEnvelope;
        }

        internal static byte[] SerializeObject(object obj)
        {
            var formatter = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                formatter.Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Copies the reply content from the stream's current position as raw bytes, without
        /// deserializing it.
        /// </summary>
        internal static byte[] SerializeEnvelopeContent(IMessageEnvelope envelope)
        {
            using (var ms = new MemoryStream())
            {
                envelope.ContentStream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        internal static object DeserializeObject(byte[] obj)
        {
            // The shared binder controls which types the formatter resolves while it deserializes.
            var formatter = new BinaryFormatter { Binder = Common.Messaging.MessageSerializationBinder.Default };
            using (var ms = new MemoryStream(obj))
            {
                return formatter.Deserialize(ms);
            }
        }
    }
}
