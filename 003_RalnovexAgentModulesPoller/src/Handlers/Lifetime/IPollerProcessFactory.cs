using Ralnovex.Agent.Modules.Poller.Contracts;

namespace Ralnovex.Agent.Modules.Poller.Handlers.Lifetime
{
    /// <summary>
    /// Creates poller processes.
    /// </summary>
    public interface IPollerProcessFactory
    {
        /// <summary>
        /// Creates a poller task for the specified configuration.
        /// </summary>
        /// <remarks>The caller of this method is responsible for disposing of the process after using it.</remarks>
        /// <param name="configuration">The poller configuration to create the process for.</param>
        /// <returns>The new poller process.</returns>
        IPollerProcess Create(PollerConfiguration configuration);
    }
}
