using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ralnovex.Common.Messaging
{
    /// <summary>
    /// Represents an exception that arises when a message queue message delivered has
    /// been previously delivered but not consumed without error.
    /// 
    /// Such repetitions should occur a finite number of times before being moved from the
    /// original queue to a Poison queue.  Any further delivery of this message due to a failure to move
    /// this message to the poison queue should be considered a poisoned message and not retried again.
    /// 
    /// The process of handling this message at this point involves removing it from the original
    /// queue and taking action on its behalf, or ignoring it and logging a critical failure somewhere.
    /// </summary>
    [Serializable]
    public abstract class PoisonedMessageException : MessageQueueException
    {
        /// <summary>
        /// A reference to the poisoned message (if the receive operation succeeded)
        /// but which threw an exception when consumed.
        /// </summary>
        public Object PoisonedMessageHandle
        {
            // Typed as Object so handlers catching the non-generic base can reach the handle
            // without knowing its type.
            get;
            // Only subclasses assign it; the generic subclass writes it through base from its
            // constructors.
            protected set;
        }

        #region CONSTRUCTORS
        /// <summary>
        /// Initializes a new instance of the <see cref="Ralnovex.Common.Messaging.PoisonedMessageException"/> class.
        /// </summary>
        protected PoisonedMessageException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Ralnovex.Common.Messaging.PoisonedMessageException"/> class.
        /// </summary>
        protected PoisonedMessageException(String message)
            : base(message)
        {
            ;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Ralnovex.Common.Messaging.PoisonedMessageException"/> class.
        /// </summary>
        protected PoisonedMessageException(String message, Exception innerException)
            : base(message, innerException)
        {
            ;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Ralnovex.Common.Messaging.PoisonedMessageException"/> class.
        /// </summary>
        protected PoisonedMessageException()
            : base()
        {
            ;
        }
        #endregion
    }

    /// <summary>
    /// Generic version of PoisonedMessageException that can specify the type of
    /// message handle that is available.
    /// </summary>
    [Serializable]
    public sealed class PoisonedMessageException<TMessageHandle> : PoisonedMessageException
    {
        /// <summary>
        /// A reference to the poisoned message (if the receive operation succeeded)
        /// but which threw an exception when consumed.
        /// </summary>
        new public TMessageHandle PoisonedMessageHandle
        {
            // Hides the base property by name only. Both read the same stored value, so callers
            // holding the non-generic type see the same handle as Object.
            get
            {
                // The public constructors always store a TMessageHandle, so this cast matches the
                // stored value.
                return (TMessageHandle)base.PoisonedMessageHandle;
            }
        }

        #region CONSTRUCTORS
        /// <summary>
        /// Initializes a new instance of the <see cref="Ralnovex.Common.Messaging.PoisonedMessageException"/> class.
        /// </summary>
        public PoisonedMessageException(TMessageHandle poisonedMessageHandle)
        {
            // No message is passed, so Message falls back to the default text supplied by
            // Exception.
            base.PoisonedMessageHandle = poisonedMessageHandle;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Ralnovex.Common.Messaging.PoisonedMessageException"/> class.
        /// </summary>
        public PoisonedMessageException(TMessageHandle poisonedMessageHandle, String message)
            : base(message)
        {
            base.PoisonedMessageHandle = poisonedMessageHandle;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Ralnovex.Common.Messaging.PoisonedMessageException"/> class.
        /// </summary>
        public PoisonedMessageException(TMessageHandle poisonedMessageHandle, String message, Exception inner)
            : base(message, inner)
        {
            base.PoisonedMessageHandle = poisonedMessageHandle;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Ralnovex.Common.Messaging.PoisonedMessageException"/> class.
        /// </summary>
        private PoisonedMessageException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Private is enough because the class is sealed; the serializer finds this constructor
            // by reflection.
            ;
        }
        #endregion
    }
}
