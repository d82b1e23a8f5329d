/*
 * Sends string messages as UTF-8 text in the body alone, with no header. Reading always yields a
 * string, whatever was sent.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;

namespace Ralnovex.Common.Messaging
{
    internal sealed class StringMessageFormatter : IMessageFormatter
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
            // The check uses the static type argument, not the runtime type, so a string passed as
            // object is refused.
            return typeof (TMessage) == typeof (String);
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
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            if (bodyStream == null)
            {
                throw new ArgumentNullException(nameof(bodyStream));
            }

            // Repeats the CanSerialise test, so callers that skipped CanSerialise still fail
            // before anything is written.
            if (typeof (TMessage) != typeof (String))
            {
                throw new SerializationException("Cannot serialise message of type :" + typeof (TMessage));
            }

            // With leaveOpen true, bodyStream stays usable after the writer is disposed, and that
            // disposal flushes the text. Encoding.UTF8 may put a byte-order mark first.
            using (StreamWriter writer = new StreamWriter(bodyStream, Encoding.UTF8, 4096, true))
            {
                writer.Write((string)(object)message);
            }
        }

        public void SerialiseHeader<TMessage>(TMessage message, Stream headerStream, CancellationToken cancellationToken)
        {
            // Headers aren't used by this formatter.
        }

        public object Deserialise(Stream bodyStream, Stream headerStream, CancellationToken cancellationToken)
        {
            if (bodyStream == null)
            {
                throw new ArgumentNullException(nameof(bodyStream));
            }

            // Detecting byte-order marks skips any mark SerialiseBody wrote, and the whole
            // remaining body becomes the string. headerStream is not read.
            using (StreamReader reader = new StreamReader(bodyStream, Encoding.UTF8, true, 4096, true))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
