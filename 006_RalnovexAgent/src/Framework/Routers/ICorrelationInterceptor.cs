/*
 * Interceptor that also registers an envelope, returning a task of another envelope.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Framework.Routers {
    public interface ICorrelationInterceptor : IMessageInterceptor {
        Task<Messaging.IMessageEnvelope> Register(Messaging.IMessageEnvelope message, CancellationToken token);
    }
}
