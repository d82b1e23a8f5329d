/*
 * Disposable message made of a header and a content stream body.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Ralnovex.Agent.Messaging {
    public interface IMessageEnvelope : IDisposable {
        MessageHeader Header { get; }
        Stream ContentStream { get; }
    }
}
