/*
 * Records every message a module routes by putting each envelope into a collection the test
 * supplies. GetRouter returns this same object, so all routing lands in RouteAsync, which adds to
 * that collection; the synchronous Route throws.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Framework.Routers;
using Ralnovex.Agent.Messaging;

namespace Ralnovex.Tests
{
    /// <summary>
    /// A module's router manager for a test: every message the module posts is collected.
    /// </summary>
    internal sealed class RecordingRouterManager : IRouterManager, IMessageRouter
    {
        /// <summary>
        /// The caller owns this collection and takes messages from it, for example with a timeout.
        /// </summary>
        private readonly BlockingCollection<IMessageEnvelope> posted;

        public RecordingRouterManager(BlockingCollection<IMessageEnvelope> posted)
        {
            this.posted = posted;
        }

        public IMessageRouter GetRouter(IMessageEnvelope message) => this;

        public void RouteAsync(IMessageEnvelope message) => posted.Add(message);

        /// <summary>
        /// Request-reply routing is not supported, so any module that awaits a reply fails here.
        /// </summary>
        public Task<IMessageEnvelope> Route(IMessageEnvelope message, CancellationToken cancellationToken) => throw new NotSupportedException();

        /// <summary>
        /// Nothing to release, because the collection belongs to the caller.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
