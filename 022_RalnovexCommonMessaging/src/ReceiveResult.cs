/*
 * Carries the outcome of one receive. That is either a message with its handle, which this result
 * owns and disposes, or one of two shared sentinels for a timeout or an empty receive.
 */
using System;

namespace Ralnovex.Common.Messaging
{
    public sealed class ReceiveResult<TMessage, TMessageHandle> : IDisposable
    {
        private bool disposed;

        /// <summary>
        /// Both sentinels come from the private constructor, which marks them disposed already, so
        /// calling Dispose on these shared instances does nothing.
        /// </summary>
        public static readonly ReceiveResult<TMessage, TMessageHandle> TimedOut
            = new ReceiveResult<TMessage, TMessageHandle>(true);

        public static readonly ReceiveResult<TMessage, TMessageHandle> Empty
            = new ReceiveResult<TMessage, TMessageHandle>(false);

        private readonly TMessageHandle messageHandle;
        private readonly TMessage message;

        public TMessageHandle MessageHandle
        {
            get { return this.messageHandle; }
        }

        public bool IsTimedOut { get; }

        public TMessage Message
        {
            get { return this.message; }
        }
        
        private ReceiveResult(bool isTimedOut)
        {
            this.message = default(TMessage);
            this.messageHandle = default(TMessageHandle);
            this.IsTimedOut = isTimedOut;

            this.disposed = true;
        }

        /// <summary>
        /// A null handle is rejected when TMessageHandle is a reference type; for a value type the
        /// check never fires. The message itself may be null.
        /// </summary>
        public ReceiveResult(TMessage message, TMessageHandle messageHandle)
        {
            if (messageHandle == null)
            {
                throw new ArgumentNullException(nameof(messageHandle));
            }

            this.messageHandle = messageHandle;
            this.message = message;
            this.IsTimedOut = false;
        }

        /// <summary>
        /// Disposes the message and then the handle, each only if it implements IDisposable. Later
        /// calls return at once.
        /// </summary>
        public void Dispose()
        {
            if (!this.disposed)
            {
                // Set this first to prevent recursion in the case that the message's disposal causes the result to dispose again.
                this.disposed = true;

                (this.Message as IDisposable)?.Dispose();
                (this.MessageHandle as IDisposable)?.Dispose();
            }
        }
    }
}
