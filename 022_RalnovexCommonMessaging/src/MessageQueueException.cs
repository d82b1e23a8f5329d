using System;
using System.Messaging;
using System.Runtime.Serialization;

namespace Ralnovex.Common.Messaging
{
    /// <summary>
    /// Represents an error that occurs while sending a message to an underlying
    /// message queue facility (such as MSMQ).
    /// </summary>
    [Serializable]
    public class MessageQueueException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageQueueException"/> class.
        /// </summary>
        public MessageQueueException()
            : base()
        {
            ;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageQueueException"/> class.
        /// </summary>
        public MessageQueueException(String message)
            : base(message)
        {
            ;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageQueueException"/> class.
        /// </summary>
        public MessageQueueException(String message, Exception inner)
            : base(message, inner)
        {
            ;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageQueueException"/> class.
        /// </summary>
        protected MessageQueueException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Needed so the serializable exception can be rebuilt when it crosses an AppDomain or
            // remoting boundary.
            ;
        }

        /// <summary>
        /// If relevant, returns the MessageQueueErrorCode for the underlying exception
        /// that occurred (such as in MSMQ).
        /// </summary>
        public MessageQueueErrorCode? ErrorCode
        {
            get
            {
                // Only the direct inner exception is checked, so an MSMQ exception wrapped a
                // second time yields null. The full name is needed because this class shares the
                // short name.
                if (this.InnerException is System.Messaging.MessageQueueException)
                {
                    return ((System.Messaging.MessageQueueException)this.InnerException).MessageQueueErrorCode;
                }
                else
                {
                    // Null also covers the case of no inner exception at all.
                    return null;
                }
            }
        }
    }
}
