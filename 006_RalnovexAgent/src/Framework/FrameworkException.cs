using System;
using System.Runtime.Serialization;

namespace Ralnovex.Agent.Framework
{
    /// <summary>
    /// The exception that is thrown when an unexpected framework error condition has occurred.
    /// </summary>
    [Serializable]
    public class FrameworkException : Exception
    {
        /// <summary>
        /// The standard exception constructors, including the serialization one, so the exception
        /// can cross serialization boundaries.
        /// </summary>
        public FrameworkException()
        {
        }

        public FrameworkException(string message)
            : base(message)
        {
        }

        public FrameworkException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected FrameworkException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
