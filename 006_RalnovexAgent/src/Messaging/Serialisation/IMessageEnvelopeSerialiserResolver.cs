/*
 * Finds a serialiser for a target type, keyed either by the content object or by the message
 * header, and returns success as a bool.
 */
using System;

namespace Ralnovex.Agent.Messaging.Serialisation {
    public interface IMessageEnvelopeSerialiserResolver {
        bool TryGetSerialiser(object content, Type type, out IMessageSerialiser serialiser);
        bool TryGetSerialiser(MessageHeader header, Type type, out IMessageSerialiser serialiser);
    }
}
