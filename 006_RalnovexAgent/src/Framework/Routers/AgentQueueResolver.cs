using Ralnovex.Agent.Messaging;
using Ralnovex.Common.Messaging;
using Ralnovex.Common.Messaging.Msmq;
using System;

namespace Ralnovex.Agent.Framework.Routers
{
	/// <summary>
	/// Resolver for selecting the queue to forward a message to.
	/// </summary>
	public sealed class AgentQueueResolver : QueueResolver
	{
		/// <summary>
		/// A single fixed outgoing queue serves every message, and this class disposes it.
		/// </summary>
		private readonly IMessageQueueReceiver<MsmqMessageHandle> outgoingQueue;
		private Boolean disposed;

		/// <summary>
		/// Initialises a new instance of the <see cref="AgentQueueResolver" /> class.
		/// </summary>
		/// <param name="outgoingQueue">The outgoing queue.</param>
		/// <param name="deadLetterQueue">The dead-letter queue.</param>
		/// <param name="pathBuilderFactory">The factory producing path builders for MSMQ message queues.</param>
		/// <param name="queueFactory">The factory producing MSMQ message queues.</param>
		public AgentQueueResolver( IMessageQueueReceiver<MsmqMessageHandle> outgoingQueue, IMessageQueueReceiver<MsmqMessageHandle> deadLetterQueue,
			IMessageQueuePathBuilderFactory pathBuilderFactory, IMessageQueueFactory<MsmqMessageHandle> queueFactory )
			: base( deadLetterQueue, pathBuilderFactory, queueFactory )
		{
			if ( outgoingQueue == null )
			{
				throw new ArgumentNullException( "outgoingQueue" );
			}
			// Only a subqueue is accepted as the outgoing queue.
			if ( !outgoingQueue.IsSubqueue )
			{
				throw new ArgumentException( "deadLetterQueue must be a subqueue.", "deadLetterQueue" );
			}
			this.outgoingQueue = outgoingQueue;
		}

		/// <summary>
		/// Gets the outgoing queue to use for the specified message.
		/// </summary>
		/// <param name="message">The message to forward.</param>
		protected override IMessageQueueReceiver<MsmqMessageHandle> GetOutgoingQueue( IMessageEnvelope message )
		{
			if ( message == null )
			{
				throw new ArgumentNullException( "message" );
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

			// Agent-scheme destinations count as incoming here, while the gateway resolver checks
			// the gateway scheme instead.
			return destination.IsAgentScheme;
		}

		/// <summary>
		/// Releases resources associated with the current instance of the <see cref="AgentQueueResolver" /> class.
		/// </summary>
		/// <param name="disposing">
		/// <code>true</code> to release both managed and unmanaged resources;
		/// <code>false</code> to release only unmanaged resources.
		/// </param>
		protected override void Dispose( Boolean disposing )
		{
			// The flag keeps repeated calls from disposing the outgoing queue twice.
			base.Dispose( disposing );

			if ( !disposed )
			{
				if ( disposing )
				{
					this.outgoingQueue.Dispose();
				}

				disposed = true;
			}
		}
	}
}
