using System;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Modules.Poller.Contracts;

namespace Ralnovex.Agent.Modules.Poller.Handlers.State
{
    /// <summary>
    /// Defines the responsibilities for a poller TCP client.
    /// </summary>
    public interface IPollerTcpClient
    {
        /// <summary>
        /// Communicates with the poller asynchronously.
        /// </summary>
        /// <typeparam name="TResponse">The response type.</typeparam>
        /// <param name="pollerCommand">The format for the poller command to transmit.</param>
        /// <param name="timeout">The length of time to wait for a response.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>An asynchronous task that contains the poller response.</returns>
        Task<TResponse> CommunicateAsync<TResponse>(string pollerCommand, TimeSpan timeout, CancellationToken cancellationToken)
            where TResponse : AgentResponse, new();
    }
}
