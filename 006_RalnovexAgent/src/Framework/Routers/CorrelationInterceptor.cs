using Ralnovex.Agent.Messaging;
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Framework.Routers
{
	/// <summary>
	/// An object for registering for correlated messages.
	/// </summary>
	public sealed class CorrelationInterceptor : ICorrelationInterceptor
	{
		/// <summary>
		/// Keyed by the request's Identifier; a reply is matched through its CorrelationIdentifier.
		/// </summary>
		private readonly ConcurrentDictionary<String, TaskCompletionSource<IMessageEnvelope>> registrations;
		/*
		* * Constructors
		*/

		/// <summary>
		/// Initialises a new instance of the <see cref="CorrelationInterceptor"></see> class.
		/// </summary>
		public CorrelationInterceptor()
		{
			this.registrations = new ConcurrentDictionary<String, TaskCompletionSource<IMessageEnvelope>>();
		}
		/*
		* * Methods
		*/

		/// <summary>
		/// Intercepts a message. If registered, the message is handled by the tasks awaiting the correlated message.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <returns>
		/// <code>true</code> if the message was intercepted; otherwise <code>false</code>.
		/// </returns>
		public Boolean Intercept( IMessageEnvelope message )
		{
			if ( message == null )
			{
				throw new ArgumentNullException( "message" );
			}

			String correlationIdentifier = message.Header.CorrelationIdentifier;
			if ( String.IsNullOrEmpty( correlationIdentifier ) )
			{
				// A message without a correlation identifier cannot be a reply, so it passes
				// through.
				return false;
			}

			if ( !registrations.TryGetValue( correlationIdentifier, out TaskCompletionSource<IMessageEnvelope> tcs ) )
			{
				return false;
			}

			// TrySetResult ignores a second reply or one arriving after cancellation, but the
			// message still counts as intercepted.
			tcs.TrySetResult( message );
			return true;
		}

		/// <summary>
		/// Registered a task for the specified message. The task will complete when the response message has been intercepted.
		/// </summary>
		/// <param name="message">The message to register for.</param>
		/// <param name="token">The cancellation token.</param>
		/// <returns>The task expecting the response message.</returns>
		public async Task<IMessageEnvelope> Register( IMessageEnvelope message, CancellationToken token )
		{
			if ( message == null )
			{
				throw new ArgumentNullException( "message" );
			}

			if ( String.IsNullOrEmpty( message.Header.Identifier ) )
			{
				throw new ArgumentException( "The message identifier is invalid.", "message" );
			}

			TaskCompletionSource<IMessageEnvelope> tcs = new TaskCompletionSource<IMessageEnvelope>();
			String identifier = message.Header.Identifier;

			// Cancellation completes the task as cancelled, and the finally below then removes the
			// registration.
			using ( token.Register( () => tcs.TrySetCanceled() ) )
			{
				// A second pending registration for the same identifier is rejected.
				if ( !this.registrations.TryAdd( identifier, tcs ) )
				{
					String messageFormat = String.Format( CultureInfo.InvariantCulture, "Message with identifier '{0}' is already registered.", identifier );
					throw new ArgumentException( messageFormat );
				}

				try
				{
					IMessageEnvelope correlatedMessage = await tcs.Task;
					return correlatedMessage;
				}
				finally
				{
					// Always removed, so completed or cancelled requests never remain registered.
					this.registrations.TryRemove( identifier, out tcs );
				}
			}
		}
	}
}
