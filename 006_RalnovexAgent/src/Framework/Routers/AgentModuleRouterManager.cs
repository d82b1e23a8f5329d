using Ralnovex.Agent.Messaging;
using System;

namespace Ralnovex.Agent.Framework.Routers
{
	/// <summary>
	/// Determines the message router to use upon an Agent module sending a message.
	/// </summary>
	internal sealed class AgentModuleRouterManager : IRouterManager
	{
		/// <summary>
		/// Every message goes to this single router, which is disposed with this manager if it is
		/// disposable.
		/// </summary>
		private readonly IMessageRouter messageBrokerRouter;
		private Boolean disposed;

		/// <summary>
		/// Initialises a new instance of the <see cref="AgentModuleRouterManager" /> class.
		/// </summary>
		/// <param name="messageBrokerRouter">The message broker router.</param>
		public AgentModuleRouterManager( IMessageRouter messageBrokerRouter )
		{
			this.messageBrokerRouter = messageBrokerRouter ?? throw new ArgumentNullException( "messageBrokerRouter" );
		}

		/// <summary>
		/// Releases all resources used by the current instance of the <see cref="AgentModuleRouterManager"/> class.
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
		}

		/// <summary>
		/// Gets an IMessageRouter to use when routing the specified message.
		/// </summary>
		/// <param name="message">The message being routed.</param>
		/// <returns>The IMessageRouter to use.</returns>
		public IMessageRouter GetRouter( IMessageEnvelope message )
		{
			CheckDisposed();

			if ( message == null )
			{
				throw new ArgumentNullException( "message" );
			}

			// The message is only checked for null; its content never changes the choice.
			return this.messageBrokerRouter;
		}

		/// <summary>
		/// Checks the current instance has not been disposed.
		/// </summary>
		/// <exception cref="ObjectDisposedException">
		/// Thrown if <see cref="disposed" /> is <code>true</code>
		/// </exception>
		private void CheckDisposed()
		{
			if ( this.disposed )
			{
				throw new ObjectDisposedException( GetType().Name );
			}
		}

		/// <summary>
		/// Releases resources associated with the current instance of the <see cref="AgentModuleRouterManager" /> class.
		/// </summary>
		/// <param name="disposing">
		/// <code>true</code> to release both managed and unmanaged resources;
		/// <code>false</code> to release only unmanaged resources.
		/// </param>
		private void Dispose( Boolean disposing )
		{
			if ( !this.disposed )
			{
				if ( disposing )
				{
					if ( this.messageBrokerRouter is IDisposable disposableRouter )
					{
						disposableRouter.Dispose();
					}
				}
			}

			// Set even when disposing is false, so GetRouter throws after any call to Dispose.
			this.disposed = true;
		}
	}
}
