using System;

namespace Ralnovex.Common.Utils.Parser
{
    /// <summary>
    /// An exception type for FlatRecordParser
    /// </summary>
    [Serializable]
    public class FlatRecordParserException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the FlatRecordParserException class
        /// </summary>
        public FlatRecordParserException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the FlatRecordParserException class with a specified error message
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public FlatRecordParserException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the FlatRecordParserException class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="inner">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public FlatRecordParserException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the FlatRecordParserException class with serialized data
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        protected FlatRecordParserException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
