/*
 * Sends messages on behalf of a module through its ModuleContext. Post routes one way and returns
 * without a reply. SendAsync tags the request with a new correlation id, awaits the routed reply
 * and checks that its content type matches TResponse. Both build envelopes through the subclass's
 * CreateEnvelope, passing the sending module's name as the origin.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Messaging;

namespace Ralnovex.Agent.Framework.Modules
{
    public abstract class Dispatcher : IDispatcher
    {
        readonly ModuleContext context;

        protected Dispatcher(ModuleContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            this.context = context;
        }

        public void Post(string destination, object message)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            IMessageEnvelope envelope = CreateEnvelope(destination, context.ModuleName, message);
            // The context's RouteAsync returns void, so Post gets no result and waits for nothing.
            context.RouteAsync(envelope);
        }

        public async Task<TResponse> SendAsync<TResponse>(string destination, object message, CancellationToken cancellationToken)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }

            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            IMessageEnvelope request = CreateEnvelope(destination, context.ModuleName, message);
            // Each request gets a fresh GUID correlation id; Post leaves this field unset.
            request.Header.CorrelationIdentifier = Guid.NewGuid().ToString();

            IMessageEnvelope responseEnvelope = await context.Route(request, cancellationToken);
            // A reply of the wrong type throws ProtocolViolationException. The message names the
            // expected type and the actual one, or "unknown" when the envelope factory cannot
            // resolve it.
            if (!responseEnvelope.Is<TResponse>())
            {
                Type responseType;
                MessageEnvelopeFactory.Default.TryGetContentType(responseEnvelope, out responseType);
                throw new ProtocolViolationException("The response message is not of the expected type. Expected: " + typeof(TResponse).Name + " Actual: " + (responseType != null ? responseType.Name : "unknown"));
            }

            TResponse response = responseEnvelope.Read<TResponse>();
            return response;
        }

        protected abstract IMessageEnvelope CreateEnvelope(string destination, ModuleName moduleName, object message);
    }
}
