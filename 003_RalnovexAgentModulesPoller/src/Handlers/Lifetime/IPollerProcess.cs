using System;

namespace Ralnovex.Agent.Modules.Poller.Handlers.Lifetime
{
    /// <summary>
    /// Defines the responsibilities of a poller process.
    /// </summary>
    public interface IPollerProcess : IDisposable
    {
        /// <summary>
        /// Starts the process.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops this process.
        /// </summary>
        void Stop();
    }
}
