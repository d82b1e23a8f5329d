/*
 * Declares a contract that writes a message into separate body and header streams and reads an
 * object back from both, with per-message checks available before serialising.
 */
using System.IO;
using System.Threading;

namespace Ralnovex.Common.Messaging
{
	public interface IMessageFormatter
	{
		bool RequiresHeader<TMessage>(TMessage message);
		bool RequiresBody<TMessage>(TMessage message);
		bool CanSerialise<TMessage>(TMessage message);

		bool HasBody<TMessage>(TMessage message);
		bool HasHeader<TMessage>(TMessage message);

		void SerialiseBody<TMessage>(TMessage message, Stream bodyStream, CancellationToken cancellationToken);
		void SerialiseHeader<TMessage>(TMessage message, Stream headerStream, CancellationToken cancellationToken);
		/// <summary>
		/// Not generic, so callers receive an object and must cast it themselves.
		/// </summary>
		object Deserialise(Stream bodyStream, Stream headerStream, CancellationToken cancellationToken);
	}
}
