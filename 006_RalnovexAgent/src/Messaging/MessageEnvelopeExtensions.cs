/*
 * Extension methods for IMessageEnvelope that find the agent named in the envelope header and read
 * its content through MessageEnvelopeFactory.Default. The generic Is<T> and Read<T> need the
 * content type at compile time. The untyped Read asks the factory for the runtime type, closes the
 * private ReadInternal<T> over it by reflection, and so reaches the same Read<T> path.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Ralnovex.Agent.Utils;

namespace Ralnovex.Agent.Messaging
{
    public static class MessageEnvelopeExtensions
    {
        public static AgentName GetAgent(this IMessageEnvelope messageEnvelope)
        {
            // The source is checked first, so when both ends use the agent scheme the source host
            // wins; when neither does, the method throws.
            var sourceAgent = messageEnvelope.Header.Source.IsAgentScheme
                                  ? messageEnvelope.Header.Source.HostName
                                  : messageEnvelope.Header.Destination.IsAgentScheme
                                        ? messageEnvelope.Header.Destination.HostName
                                        : throw new InvalidOperationException("An agent is not specified for the message source or destination.");
            return new AgentName(sourceAgent.Name);
        }

        public static bool Is<T>(this IMessageEnvelope messageEnvelope)
        {
            return MessageEnvelopeFactory.Default.HasContentType<T>(messageEnvelope);
        }

        public static T Read<T>(this IMessageEnvelope messageEnvelope)
        {
            return MessageEnvelopeFactory.Default.ReadContentAs<T>(messageEnvelope);
        }

        #pragma warning disable IDE0060 // Remove unused parameter
        // ReSharper disable once UnusedParameter.Local
        private static T ReadInternal<T>(IMessageEnvelope messageEnvelope)
        #pragma warning restore IDE0060 // Remove unused parameter
        {
            return Read<T>(messageEnvelope);
        }

        /// <summary>
        /// Looked up once when the class initialises; the NonPublic and Static flags are needed
        /// because ReadInternal is private and static.
        /// </summary>
        private static readonly MethodInfo readMethod = typeof(MessageEnvelopeExtensions).GetMethod(nameof(ReadInternal), BindingFlags.NonPublic | BindingFlags.Static);

        public static object Read(this IMessageEnvelope messageEnvelope)
        {
            // Without a known content type no generic method can be closed, so the envelope is
            // rejected before any reflection runs.
            if (!MessageEnvelopeFactory.Default.TryGetContentType(messageEnvelope, out Type type))
            {
                throw new SerializationException("The message type could not be obtained from the message envelope.");
            }

            var method = readMethod.MakeGenericMethod(type);
            // The target is null because the method is static; anything thrown inside Read<T>
            // comes out wrapped in a TargetInvocationException.
            var message = method.Invoke(null, new object[] { messageEnvelope });

            return message;
        }
    }
}
