/*
 * Writes each message as a single body through the runtime's binary formatter and reads it back
 * from that body alone. The capability checks report a body and no header for every message, so
 * callers write and read only the body stream, and asking for a header throws.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace Ralnovex.Common.Messaging
{
    internal sealed class BinaryFormatter : IMessageFormatter
    {
        public bool RequiresHeader<TMessage>(TMessage message)
        {
            return false;
        }

        public bool RequiresBody<TMessage>(TMessage message)
        {
            return true;
        }

        public bool CanSerialise<TMessage>(TMessage message)
        {
            return true;
        }

        public bool HasBody<TMessage>(TMessage message)
        {
            return true;
        }

        public bool HasHeader<TMessage>(TMessage message)
        {
            return false;
        }

        public void SerialiseBody<TMessage>(TMessage message, Stream bodyStream, CancellationToken cancellationToken)
        {
            // A null message or stream is rejected before any bytes reach the stream.
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (bodyStream == null)
            {
                throw new ArgumentNullException(nameof(bodyStream));
            }

            // A fresh formatter per call means no state carries over between messages.
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            formatter.Serialize(bodyStream, message);
        }

        public void SerialiseHeader<TMessage>(TMessage message, Stream headerStream, CancellationToken cancellationToken)
        {
            // This matches RequiresHeader and HasHeader, which always return false.
            throw new NotSupportedException("Serialization of headers is not supported by this formatter.");
        }

        public object Deserialise(Stream bodyStream, Stream headerStream, CancellationToken cancellationToken)
        {
            if (bodyStream == null)
            {
                throw new ArgumentNullException(nameof(bodyStream));
            }

            // The header stream is ignored here, and the binder decides which type each serialised
            // type name maps to as objects are rebuilt.
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = MessageSerializationBinder.Default };
            // The result is typed as object, so callers cast it to the message type they expect.
            return formatter.Deserialize(bodyStream);
        }
    }
}
