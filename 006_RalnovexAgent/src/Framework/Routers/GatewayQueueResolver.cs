using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Messaging.Serialisation;
using Ralnovex.Common.Messaging;
using Ralnovex.Common.Messaging.Msmq;
using System;
using System.Collections.Concurrent;

namespace Ralnovex.Agent.Framework.Routers
{
	/// <summary>
	/// Resolver for selecting the queue to forward a message to.
	/// </summary>
	public sealed class GatewayQueueResolver : QueueResolver
	{
		private readonly IMessageQueuePathBuilderFactory pathBuilderFactory;
		private readonly IMessageQueueFactory<MsmqMessageHandle> queueFactory;
		/// <summary>
		/// One receiver per destination agent, opened on first use and disposed with this resolver.
		/// </summary>
		private readonly ConcurrentDictionary<AgentName, IMessageQueueReceiver<MsmqMessageHandle>> agentQueues;
		private Boolean disposed;

		/// <summary>
		/// Initialises a new instance of the <see cref="GatewayQueueResolver" /> class.
		/// </summary>
		/// <param name="deadLetterQueue">The dead-letter queue.</param>
		/// <param name="pathBuilderFactory">The message queue path builder factory.</param>
		/// <param name="queueFactory">The message queue factory.</param>
		public GatewayQueueResolver( IMessageQueueReceiver<MsmqMessageHandle> deadLetterQueue, IMessageQueuePathBuilderFactory pathBuilderFactory, IMessageQueueFactory<MsmqMessageHandle> queueFactory )
			: base( deadLetterQueue, pathBuilderFactory, queueFactory )
		{
			// Kept here as well as in the base so receivers for agents can be opened on demand.
			this.pathBuilderFactory = pathBuilderFactory;
			this.queueFactory = queueFactory;
			this.agentQueues = new ConcurrentDictionary<AgentName, IMessageQueueReceiver<MsmqMessageHandle>>();
		}

		/// <summary>
		/// Releases resources associated with the current instance of the <see cref="GatewayQueueResolver" /> class.
		/// </summary>
		/// <param name="disposing">
		/// <code>true</code> to release both managed and unmanaged resources;
		/// <code>false</code> to release only unmanaged resources.
		/// </param>
		protected override void Dispose( Boolean disposing )
		{
			// Receivers are disposed and the map cleared, and the flag makes later calls do
			// nothing further.
			base.Dispose( disposing );

			if ( !disposed )
			{
				if ( disposing )
				{
					foreach ( IMessageQueueReceiver<MsmqMessageHandle> queue in this.agentQueues.Values )
					{
						queue.Dispose();
					}

					agentQueues.Clear();
				}

				disposed = true;
			}
		}

		/// <summary>
		/// Gets the outgoing queue to use for the specified message.
		/// </summary>
		/// <param name="message">The message to forward.</param>
		/// <returns>The out going queue.</returns>
		protected override IMessageQueueReceiver<MsmqMessageHandle> GetOutgoingQueue( IMessageEnvelope message )
		{
			if ( message == null )
			{
				throw new ArgumentNullException( "message" );
			}

			AgentName destination;
			try
			{
				// The destination host name must form a valid AgentName, or no queue is returned.
				destination = new AgentName( message.Header.Destination.HostName.ToString() );
			}
			catch ( ArgumentException )
			{
				// The destination is not a valid Agent name.
				return null;
			}

			if ( !agentQueues.TryGetValue( destination, out IMessageQueueReceiver<MsmqMessageHandle> outgoingQueue ) )
			{
				IMessageQueuePathBuilder<AgentName> pathBuilder = this.pathBuilderFactory.GetAgentMessageQueuePathBuilder( false );
				String queuePath = pathBuilder.GetMessageQueuePath( destination );

				IMessageQueueReceiver<MsmqMessageHandle> queue =
					queueFactory.OpenReceiver( queuePath, MessageEnvelopeMsmqSerialiser.Instance );

				// The message queue is allocated lazily.
				// This may lead to multiple instances being open for the same queue if this GatewayQueueResolver is used across multiple threads.
				outgoingQueue = agentQueues.GetOrAdd( destination, queue );

				// Free up resources associated with multiple instances of the same queue.
				if ( queue != outgoingQueue )
				{
					queue.Dispose();
				}
			}

			return outgoingQueue;
		}

		/// <summary>
		/// Determines whether the message being forwarded is an incoming message.
		/// </summary>
		/// <param name="destination">The destination of the message being forwarded.</param>
		/// <returns><code>true</code> is the message is incoming; otherwise, <code>false</code>.</returns>
		protected override Boolean IsIncomingMessage( AgentUri destination )
		{
			if ( destination == null )
			{
				throw new ArgumentNullException( "destination" );
			}

			// Gateway-scheme destinations count as incoming for this resolver.
			return destination.IsGatewayScheme;
		}
	}
}
