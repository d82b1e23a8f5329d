/*
 * Writes and reads message bodies with DataContractSerializer and reports that every message
 * needs, has and can produce a body. The inherited TypeHeaderMessageFormatter supplies the Type
 * passed to Deserialise, so the reading side must resolve the same type that was written.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;

namespace Ralnovex.Common.Messaging
{
    internal sealed class DataContractMessageFormatter : TypeHeaderMessageFormatter
    {
        public override bool RequiresBody<TMessage>(TMessage message)
        {
            return true;
        }

        public override bool CanSerialise<TMessage>(TMessage message)
        {
            return true;
        }

        public override bool HasBody<TMessage>(TMessage message)
        {
            return true;
        }

        public override void SerialiseBody<TMessage>(TMessage message, Stream bodyStream, CancellationToken cancellationToken)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (bodyStream == null)
            {
                throw new ArgumentNullException(nameof(bodyStream));
            }

            // Building the serialiser from the runtime type rather than TMessage lets a derived
            // message write its own contract, so the reader must be given that derived type.
            DataContractSerializer serialiser = new DataContractSerializer(message.GetType());
            serialiser.WriteObject(bodyStream, message);
        }

        protected override object Deserialise(Stream bodyStream, Type type, CancellationToken cancellationToken)
        {
            if (bodyStream == null)
            {
                throw new ArgumentNullException(nameof(bodyStream));
            }

            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // A new serialiser is built on every call, so no state is shared between reads.
            DataContractSerializer serialiser = new DataContractSerializer(type);
            return serialiser.ReadObject(bodyStream);
        }
    }
}
