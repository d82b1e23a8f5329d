namespace Ralnovex.Agent.Framework.Routers
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    ///  The exception thrown when an error is encountered in the <see cref="MessageRouter" />.
    /// </summary>
    [Serializable]
    public class MessageRouterException : FrameworkException
    {
        public MessageRouterException()
        {
        }

        public MessageRouterException(string message) : base(message)
        {
        }

        public MessageRouterException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor, needed so that the [Serializable] exception can be rebuilt
        /// when deserialized.
        /// </summary>
        protected MessageRouterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
