using Ralnovex.Agent.Adapters.Web;
using System;
using System.Threading;
using System.Web.Hosting;

namespace Ralnovex.Agent.Framework.Routers
{
	/// <summary>
	/// A registration for disposing a <see cref="CancellationTokenSource" />.
	/// </summary>
	public sealed class CancellationTokenSourceRegistration : IRegisteredObject
	{
		/// <summary>
		/// Cancelled when the host stops this object; this class does not dispose it.
		/// </summary>
		private readonly CancellationTokenSource cancellationTokenSource;
		private readonly IHostingEnvironment hostingEnvironment;
		/*
		* * Constructors
		*/

		/// <summary>Initialises a new instance of the <see cref="CancellationTokenSourceRegistration"></see> class.</summary>
		/// <param name="cancellationTokenSource">The cancellation token source.</param>
		public CancellationTokenSourceRegistration( CancellationTokenSource cancellationTokenSource ) : this(
			cancellationTokenSource,
			HostingEnvironmentAdapter.Instance )
		{
		}

		/// <summary>Initialises a new instance of the <see cref="CancellationTokenSourceRegistration"></see> class.</summary>
		/// <param name="cancellationTokenSource">The cancellation token source.</param>
		/// <param name="hostingEnvironment">The hosting environment.</param>
		internal CancellationTokenSourceRegistration( CancellationTokenSource cancellationTokenSource, IHostingEnvironment hostingEnvironment )
		{
			this.cancellationTokenSource = cancellationTokenSource ?? throw new ArgumentNullException( "cancellationTokenSource" );
			this.hostingEnvironment = hostingEnvironment ?? throw new ArgumentNullException( "hostingEnvironment" );
		}
		/*
		* * Methods
		*/

		/// <summary>
		/// Registers this instance with the hosting environment for automatic cancellation.
		/// </summary>
		public void Register()
		{
			// Until this is called, host shutdown does not cancel the source.
			this.hostingEnvironment.RegisterObject( this );
		}

		/// <summary>
		/// Stops the registered object from running.
		/// </summary>
		/// <param name="immediate">
		/// true to indicate the registered object should unregister from the hosting environment before returning; otherwise, false.
		/// </param>
		void IRegisteredObject.Stop( Boolean immediate )
		{
			// Cancel comes before unregistering, so the token is already cancelled by the time the
			// host treats this object as finished.
			this.cancellationTokenSource.Cancel();
			this.hostingEnvironment.UnregisterObject( this );
		}
	}
}
