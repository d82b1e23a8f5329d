/*
 * Routes an envelope either by awaiting a returned envelope with cancellation, or through
 * RouteAsync, which returns void.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Framework.Routers {
    public interface IMessageRouter {
        Task<Messaging.IMessageEnvelope> Route(Messaging.IMessageEnvelope message, CancellationToken cancellationToken);
        void RouteAsync(Messaging.IMessageEnvelope message);
    }
}
