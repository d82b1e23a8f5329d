/*
 * Sends messages to a named destination, either by Post, which returns void, or by awaiting a
 * typed response with a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Framework.Modules {
    public interface IDispatcher {
        void Post(string destination, object message);

        Task<TResponse> SendAsync<TResponse>(
            string destination,
            object message,
            CancellationToken cancellationToken);
    }
}
