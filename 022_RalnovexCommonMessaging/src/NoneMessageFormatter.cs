/*
 * A formatter whose every interface member throws NotSupportedException, including the query
 * methods, so it cannot even be probed with CanSerialise or HasBody. All members are implemented
 * explicitly, so they are reachable only through an IMessageFormatter reference, such as the one
 * MessageFormatters.None returns. Any send or receive path that hands it a message fails at the
 * first call rather than producing an empty or partial payload.
 */
using System;
using System.IO;
using System.Threading;

namespace Ralnovex.Common.Messaging
{
    internal sealed class NoneMessageFormatter : IMessageFormatter
    {
        bool IMessageFormatter.RequiresHeader<TMessage>(TMessage message)
        {
            throw new NotSupportedException();
        }

        bool IMessageFormatter.RequiresBody<TMessage>(TMessage message)
        {
            throw new NotSupportedException();
        }

        bool IMessageFormatter.CanSerialise<TMessage>(TMessage message)
        {
            throw new NotSupportedException();
        }

        bool IMessageFormatter.HasBody<TMessage>(TMessage message)
        {
            throw new NotSupportedException();
        }

        bool IMessageFormatter.HasHeader<TMessage>(TMessage message)
        {
            throw new NotSupportedException();
        }

        void IMessageFormatter.SerialiseBody<TMessage>(TMessage message, Stream bodyStream, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        void IMessageFormatter.SerialiseHeader<TMessage>(TMessage message, Stream headerStream, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        object IMessageFormatter.Deserialise(Stream bodyStream, Stream headerStream, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }
    }
}
