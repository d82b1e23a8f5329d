/*
 * Tests the agent messaging layer. Envelopes of four content kinds go through the queue
 * serialiser's separate header and body streams and come back with their identity and content. The
 * handler selector routes an envelope by content type or by destination action. A header keeps its
 * creation date through BinaryFormatter, and each reader of binary bodies accepts the listed types
 * and refuses any other. Cancellation is found inside an AggregateException. The tests share only
 * the static factory and serialiser instances and need no call order between them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using ProtoBuf;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Messaging.Serialisation;
using Ralnovex.Agent.Utils;
using Xunit;

namespace Ralnovex.Agent.Tests
{
    /// <summary>
    /// The four request types differ only in their serialisation attribute, so Contents hands the
    /// envelope factory one content of each kind; the protobuf one is expected back with the
    /// protobuf media type.
    /// </summary>
    [ProtoContract]
    public sealed class ProtoRequest
    {
        [ProtoMember(1)]
        public string Text { get; set; }
    }

    [DataContract]
    public sealed class ContractRequest
    {
        [DataMember]
        public string Text { get; set; }
    }

    [JsonCompressed]
    public sealed class JsonRequest
    {
        public string Text { get; set; }
    }

    [Serializable]
    public sealed class BinaryRequest
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// Value is typed as object, so one holder can carry both the list of permitted types and a
    /// refused StringBuilder through the binary readers.
    /// </summary>
    [Serializable]
    public sealed class BinaryHolder
    {
        public object Value { get; set; }
    }

    public class MessagingTests
    {
        /// <summary>
        /// Each row is a content and its expected media type; null means the media type is not
        /// checked (see the mediaType != null branch).
        /// </summary>
        public static IEnumerable<object[]> Contents()
        {
            yield return new object[] { new ProtoRequest { Text = "proto" }, "application/vnd.google.protobuf" };
            yield return new object[] { new ContractRequest { Text = "contract" }, null };
            yield return new object[] { new JsonRequest { Text = "json" }, null };
            yield return new object[] { new BinaryRequest { Text = "binary" }, "application/octet-stream" };
        }

        [Theory]
        [MemberData(nameof(Contents))]
        public void EnvelopeSurvivesTheQueueFormatter(object content, string mediaType)
        {
            var factory = MessageEnvelopeFactory.Default;
            var envelope = factory.CreateMessageEnvelope(content);
            // The destination is set after creation, so the round trip checks that a changed
            // header field is written, not only the factory's defaults.
            envelope.Header.Destination = AgentUri.Parse("agent://ABC234/Poller/8.2.0.0/Poll");

            var header = new MemoryStream();
            var body = new MemoryStream();
            MessageEnvelopeMsmqSerialiser.Instance.SerialiseHeader(envelope, header, CancellationToken.None);
            MessageEnvelopeMsmqSerialiser.Instance.SerialiseBody(envelope, body, CancellationToken.None);
            // Both streams are left at their end by the writes; without rewinding, Deserialise
            // would start reading past the data.
            header.Position = 0;
            body.Position = 0;
            // Deserialise takes the body first and the header second, the reverse of the order of
            // the two serialise calls above.
            var read = (IMessageEnvelope)MessageEnvelopeMsmqSerialiser.Instance.Deserialise(body, header, CancellationToken.None);

            Assert.Equal(envelope.Header.Identifier, read.Header.Identifier);
            Assert.Equal(envelope.Header.Destination, read.Header.Destination);
            if (mediaType != null)
            {
                Assert.Equal(mediaType, read.Header.MediaType.MediaType);
            }

            // The content's CLR type must be recovered from the read envelope alone, since nothing
            // else is carried across the streams.
            Assert.True(factory.TryGetContentType(read, out var type));
            Assert.Equal(content.GetType(), type);
            // Every request type has a Text property, so comparing Text through reflection checks
            // the content of any row with one line.
            var text = content.GetType().GetProperty("Text");
            // ReadContentAs is generic and the type is known only at run time, so
            // ReadContentAs<type> is built with MakeGenericMethod and invoked on the factory.
            var readContent = typeof(MessageEnvelopeFactory).GetMethod(nameof(MessageEnvelopeFactory.ReadContentAs)).MakeGenericMethod(type).Invoke(factory, new object[] { read });
            Assert.Equal(text.GetValue(content), text.GetValue(readContent));
        }

        /// <summary>
        /// One method is chosen by its ContractRequest parameter and the other by the Reset action;
        /// Calls records each dispatch in order so the test can check both which handlers ran and
        /// how often.
        /// </summary>
        public sealed class SampleHandler : AgentMessageHandler
        {
            public readonly List<string> Calls = new List<string>();

            [KnownMessageType]
            public void Handle(ContractRequest request, CancellationToken cancellationToken)
            {
                Calls.Add("type:" + request.Text);
            }

            /// <summary>
            /// The test sends the action in lower case ("reset") and expects this method to run,
            /// recording the destination's own casing.
            /// </summary>
            [KnownMessageAction("Reset")]
            public void Reset(IMessageEnvelope message, CancellationToken cancellationToken)
            {
                Calls.Add("action:" + message.Header.Destination.Action);
            }
        }

        [Fact]
        public void HandlerSelectorDispatchesByContentTypeAndByAction()
        {
            var handler = new SampleHandler();
            var selector = new HandlerSelector();
            selector.Add(handler);

            var byType = MessageEnvelopeFactory.Default.CreateMessageEnvelope(new ContractRequest { Text = "one" });
            // JsonRequest has no type handler, so only the destination action can select a handler
            // for this envelope.
            var byAction = MessageEnvelopeFactory.Default.CreateMessageEnvelope(new JsonRequest { Text = "two" });
            byAction.Header.Destination = AgentUri.Parse("agent://ABC234/Poller/8.2.0.0/reset");
            // Neither its type nor its action matches, so GetHandlers must give nothing and Calls
            // must not grow.
            var unknown = MessageEnvelopeFactory.Default.CreateMessageEnvelope(new JsonRequest { Text = "three" });

            foreach (var envelope in new[] { byType, byAction, unknown })
            {
                foreach (var selected in selector.GetHandlers(envelope))
                {
                    selected.Handle(envelope, CancellationToken.None);
                }
            }

            // Exactly two calls: one by type and one by action, with none for the unknown
            // envelope.
            Assert.Equal(new[] { "type:one", "action:reset" }, handler.Calls);
            // A second SampleHandler, with the same type and action, is refused with
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => selector.Add(new SampleHandler()));
        }

        [Fact]
        public void HeaderKeepsItsCreationDateThroughBinarySerialisation()
        {
            var header = MessageEnvelopeFactory.Default.CreateMessageEnvelope(new BinaryRequest { Text = "binary" }).Header;
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, header);
            stream.Position = 0;

            // Only CreationDate is compared, so other header fields can change through the
            // formatter without failing this test.
            Assert.Equal(header.CreationDate, ((MessageHeader)formatter.Deserialize(stream)).CreationDate);
        }

        /// <summary>
        /// Each reader of binary bodies reads a message of the program's own types, collections,
        /// exceptions and plain data, and refuses a body that names another type.
        /// </summary>
        [Fact]
        public void BinaryBodiesAreReadOnlyWithTheTypesAMessageHolds()
        {
            // The list mixes a Version, an exception, a TimeSpan, a Uri and a dictionary, the
            // kinds of value the summary says a message may hold.
            var message = new BinaryHolder { Value = new List<object> { new Version(8, 2), new InvalidOperationException("failed"), TimeSpan.FromSeconds(1), new Uri("http://127.0.0.1/"), new Dictionary<string, int> { { "one", 1 } } } };
            // StringBuilder is none of those kinds, so every reader must throw
            // SerializationException for this body.
            var other = new BinaryHolder { Value = new System.Text.StringBuilder("other") };
            var readers = new Func<byte[], object>[]
            {
                bytes => new MessageBinarySerialiser().Deserialise<BinaryHolder>(new MemoryStream(bytes)),
                bytes => Pre77MessageBinarySerialiser.Default.Deserialise<BinaryHolder>(new MemoryStream(bytes)),
                bytes => Common.Messaging.MessageFormatters.Binary.Deserialise(new MemoryStream(bytes), null, CancellationToken.None),
                Framework.Gateway.GatewayModuleServerService.DeserializeObject,
            };

            foreach (var read in readers)
            {
                // Every reader gets bytes written by the same SerializeObject, so the four readers
                // are checked against one writer.
                var values = (List<object>)((BinaryHolder)read(Framework.Gateway.GatewayModuleServerService.SerializeObject(message))).Value;
                Assert.Equal(new Version(8, 2), values[0]);
                // Exceptions compare by reference, so the read exception is checked through its
                // Message.
                Assert.Equal("failed", ((Exception)values[1]).Message);
                Assert.Throws<SerializationException>(() => read(Framework.Gateway.GatewayModuleServerService.SerializeObject(other)));
            }
        }

        [Fact]
        public void CancellationIsFoundAmongTheExceptionsOfAnAggregate()
        {
            using (var source = new CancellationTokenSource())
            {
                // The token is cancelled before the aggregate is built, so the
                // OperationCanceledException inside carries an already cancelled token.
                source.Cancel();
                var aggregate = new AggregateException(new InvalidOperationException(), new OperationCanceledException(source.Token));

                // Running on Task.Run with a 10 second wait turns a hang into a failed assertion
                // instead of a stalled test run.
                var decided = Task.Run(() => ExceptionExtensions.IsCancellationRequested(source.Token, aggregate));

                Assert.True(decided.Wait(TimeSpan.FromSeconds(10)));
                Assert.True(decided.Result);
            }
        }
    }
}
