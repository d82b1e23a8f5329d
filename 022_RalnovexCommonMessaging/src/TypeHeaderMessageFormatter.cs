/*
 * Base for formatters that write the message's runtime type name as a header and use it to choose
 * the target type on read. Subclasses supply body handling and the typed Deserialise overload.
 * Reading resolves the header with Type.GetType first, then passes the body stream and that Type
 * to the subclass.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;

namespace Ralnovex.Common.Messaging
{
    public abstract class TypeHeaderMessageFormatter : IMessageFormatter
    {
        public abstract bool RequiresBody<TMessage>(TMessage message);

        public abstract bool CanSerialise<TMessage>(TMessage message);

        public abstract bool HasBody<TMessage>(TMessage message);

        public abstract void SerialiseBody<TMessage>(TMessage message, Stream bodyStream, CancellationToken cancellationToken);

        protected abstract object Deserialise(Stream bodyStream, Type type, CancellationToken cancellationToken);

        public bool RequiresHeader<TMessage>(TMessage message)
        {
            return true;
        }

        public bool HasHeader<TMessage>(TMessage message)
        {
            return true;
        }

        public virtual void SerialiseHeader<TMessage>(TMessage message, Stream headerStream, CancellationToken cancellationToken)
        {
            if (headerStream == null)
            {
                throw new ArgumentNullException(nameof(headerStream));
            }

            // Uses the runtime type, not TMessage, so a derived message sent as its base type is
            // read back as the derived type. A null message throws here.
            Type messageType = message.GetType();

            using (StreamWriter writer = new StreamWriter(headerStream, Encoding.UTF8, 200, true))
            {
                // The name is written as bare UTF-8 with no terminator, because the reader treats
                // everything to the end of the header stream as the name.
                writer.Write(messageType.AssemblyQualifiedName ?? messageType.FullName);
            }
        }

        public object Deserialise(Stream bodyStream, Stream headerStream, CancellationToken cancellationToken)
        {
            if (headerStream == null)
            {
                throw new ArgumentNullException(nameof(headerStream));
            }

            Type messageType = DeserialiseHeader(headerStream);

            // Calls the protected abstract overload, so the body is read only after the header has
            // resolved to a Type.
            return this.Deserialise(bodyStream, messageType, cancellationToken);
        }

        private static Type DeserialiseHeader(Stream headerStream)
        {
            using (StreamReader reader = new StreamReader(headerStream, Encoding.UTF8, true, 200, true))
            {
                try
                {
                    // With throwOnError true, an unknown or unloadable name throws; that error is
                    // rewrapped as SerializationException with the original kept as the inner
                    // exception.
                    return Type.GetType(reader.ReadToEnd(), true);
                }
                catch (Exception exception)
                {
                    throw new SerializationException("Could not deserialise header.", exception);
                }
            }
        }
    }
}
