namespace Ralnovex.Agent.Framework.Routers
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Ralnovex.Agent.Messaging;

    /// <summary>
    ///  A class wrapping a <see cref="TaskCompletionSource{IMessageEnvelope}" /> for providing notifcation regarding
    ///  the delivery of a dispatched <see cref="IMessageEnvelope" /> request.
    /// </summary>
    internal sealed class MessageCompletionSource : IDisposable
    {
        /// <summary>
        /// Owned by this instance and disposed in Dispose together with the registration.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;

        /// <summary>
        ///  A flag indicating whether the <see cref="MessageCompletionSource" /> has been disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        ///  The task completion source.
        /// </summary>
        private readonly TaskCompletionSource<IMessageEnvelope> taskCompletionSource;

        /// <summary>
        ///  Initialises a new instance of the <see cref="MessageCompletionSource" /> class.
        /// </summary>
        /// <param name="cancellationTokenSource">
        ///  The cancellation token source.
        /// </param>
        public MessageCompletionSource(CancellationTokenSource cancellationTokenSource)
        {
            // Created without options, so continuations may run synchronously on the thread that
            // completes it.
            this.taskCompletionSource = new TaskCompletionSource<IMessageEnvelope>();
            this.cancellationTokenSource = cancellationTokenSource;
        }

        /// <summary>
        ///  Gets the <see cref="CancellationTokenSource" />.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource
        {
            get
            {
                return this.cancellationTokenSource;
            }
        }

        /// <summary>
        ///  Gets or sets the <see cref="CancellationTokenRegistration" />.
        /// </summary>
        public CancellationTokenRegistration CancellationTokenRegistration { get; set; }

        /// <summary>
        ///  Gets the <see cref="TaskCompletionSource{IMessageEnvelope}" />.
        /// </summary>
        public TaskCompletionSource<IMessageEnvelope> TaskCompletionSource
        {
            get
            {
                return this.taskCompletionSource;
            }
        }

        /// <summary>
        /// The registration is released before the token source it came from. A registration that
        /// was never set is a default value, and disposing it does nothing. A second call does
        /// nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    this.CancellationTokenRegistration.Dispose();
                    this.CancellationTokenSource.Dispose();
                }

                this.disposed = true;
            }
        }

        /// <summary>
        /// There is no finalizer, so nothing is released unless Dispose is called.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}
