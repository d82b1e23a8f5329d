/*
 * Exercises message routing and poison handling on this run's private queues. The broker test
 * commits three envelopes to the broker queue and runs a `MessageBroker` with an
 * `AgentQueueResolver`. It then peeks each destination queue from a second AppDomain. The poison
 * test puts a message that is not an envelope into a module queue. It checks that
 * `PoisonMessageHandler` moves the message to the poison queue.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Agent.Framework.Configuration;
using Ralnovex.Agent.Framework.Modules;
using Ralnovex.Agent.Framework.Routers;
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Messaging.Msmq;
using Ralnovex.Agent.Messaging.Serialisation;
using Ralnovex.Common.Messaging;
using Ralnovex.Common.Messaging.Msmq;
using Xunit;

namespace Ralnovex.Agent.Tests
{
    /// <summary>
    /// Reads a queue from a second AppDomain, with factories and caches of its own.
    /// </summary>
    public sealed class RemoteReceiver : MarshalByRefObject
    {
        /// <summary>
        /// Peeks rather than receives, so the message stays in the queue. It returns null after a
        /// 20-second timeout, so the caller's equality assert fails with a clear value instead of
        /// an exception.
        /// </summary>
        public string PeekIdentifier(string path)
        {
            using (var receiver = MsmqFactory.Default.OpenReceiver(path, MessageEnvelopeMsmqSerialiser.Instance))
            {
                var result = receiver.PeekAsync<MessageEnvelope>(TimeSpan.FromSeconds(20)).GetAwaiter().GetResult();
                return result.IsTimedOut ? null : result.Message.Header.Identifier;
            }
        }
    }

    public class QueueRoutingTests
    {
        private static readonly IMessageQueuePathBuilder<AgentQueue> agentPaths = MsmqPathBuilderFactory.Agent.GetMessageQueuePathBuilder(false);

        public QueueRoutingTests()
        {
            // Purging before each test stops messages left by an earlier test from satisfying a
            // peek.
            QueueEnvironment.Clear();
        }

        private static IMessageEnvelope Envelope(string destination)
        {
            // The message text carries the destination string, so each envelope's content shows
            // where it was meant to go.
            var envelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(new ContractRequest { Text = destination });
            // A null destination leaves the header without a destination; that envelope should end
            // up in the dead-letter queue.
            envelope.Header.Destination = destination == null ? null : AgentUri.Parse(destination);
            return envelope;
        }

        [Fact]
        public void BrokerRoutesEachMessageToTheQueueOfItsDestination()
        {
            var factory = MsmqFactory.Default;
            var serialiser = MessageEnvelopeMsmqSerialiser.Instance;
            var toModule = Envelope("agent://ABC234/Router/8.2.0.0/Poll");
            var toGateway = Envelope("gateway://server1/Router/8.2.0.0");
            var toNobody = Envelope(null);
            using (var sender = factory.OpenSender(agentPaths.GetMessageQueuePath(AgentQueue.Broker), serialiser))
            {
                // The three enqueues commit together only when `Complete` runs before the scope is
                // disposed. Otherwise none of them is sent.
                using (var scope = new System.Transactions.TransactionScope())
                {
                    sender.Enqueue(toModule);
                    sender.Enqueue(toGateway);
                    sender.Enqueue(toNobody);
                    scope.Complete();
                }
            }

            using (var cancellation = new CancellationTokenSource())
            using (var resolver = new AgentQueueResolver(
                       factory.OpenReceiver(agentPaths.GetMessageQueuePath(AgentQueue.Gateway), serialiser),
                       factory.OpenReceiver(agentPaths.GetMessageQueuePath(AgentQueue.DeadLetter), serialiser),
                       MsmqPathBuilderFactory.Agent, factory))
            using (var broker = new MessageBroker(factory.OpenReceiver(agentPaths.GetMessageQueuePath(AgentQueue.Broker), serialiser), resolver, cancellation.Token))
            {
                broker.Task.Start();
                // The second domain uses the same setup information, so it finds the same
                // assemblies. Its own factories and caches mean the peeks do not reuse queues
                // already opened in this domain.
                var domain = AppDomain.CreateDomain("receiver", null, AppDomain.CurrentDomain.SetupInformation);
                try
                {
                    var remote = (RemoteReceiver)domain.CreateInstanceAndUnwrap(typeof(RemoteReceiver).Assembly.FullName, typeof(RemoteReceiver).FullName);
                    var modulePath = MsmqPathBuilderFactory.Agent.GetModuleMessageQueuePathBuilder(false).GetMessageQueuePath(new ModuleName("Router", new Version(8, 2, 0, 0)));

                    // A module queue is a subqueue of the agent queue, written after a ';' and
                    // named after the module.
                    Assert.Equal(QueueEnvironment.AgentQueuePath + ";Router", modulePath);
                    // An agent-scheme destination goes to the module's subqueue, a gateway-scheme
                    // destination goes to the gateway queue, and a message with no destination
                    // goes to the dead-letter queue.
                    Assert.Equal(toModule.Header.Identifier, remote.PeekIdentifier(modulePath));
                    Assert.Equal(toGateway.Header.Identifier, remote.PeekIdentifier(agentPaths.GetMessageQueuePath(AgentQueue.Gateway)));
                    Assert.Equal(toNobody.Header.Identifier, remote.PeekIdentifier(agentPaths.GetMessageQueuePath(AgentQueue.DeadLetter)));
                }
                finally
                {
                    // Unloads the second domain before cancelling the broker, whether or not the
                    // asserts passed.
                    AppDomain.Unload(domain);
                    cancellation.Cancel();
                }
            }
        }

        [Fact]
        public async Task MessageThatCannotBeReadIsPoisonedAndMovedToThePoisonQueue()
        {
            var factory = MsmqFactory.Default;
            var serialiser = MessageEnvelopeMsmqSerialiser.Instance;
            var modulePath = MsmqPathBuilderFactory.Agent.GetModuleMessageQueuePathBuilder(false).GetMessageQueuePath(new ModuleName("Broken", new Version(8, 2, 0, 0)));
            // The sender uses the data contract formatter, so the message body is a bare
            // `ContractRequest` that the envelope serialiser cannot read.
            using (var sender = factory.OpenSender(agentPaths.GetMessageQueuePath(AgentQueue.Broker), MessageFormatters.DataContract))
            using (var broker = factory.OpenReceiver(agentPaths.GetMessageQueuePath(AgentQueue.Broker), MessageFormatters.DataContract))
            using (var module = factory.OpenReceiver(modulePath, serialiser))
            using (var retry = factory.OpenReceiver(modulePath + "-retry", serialiser))
            using (var poison = factory.OpenReceiver(agentPaths.GetMessageQueuePath(AgentQueue.Poison), serialiser))
            using (var handler = new PoisonMessageHandler(new QueueConfigurationSection(), module, retry, poison))
            {
                sender.Enqueue(new ContractRequest { Text = "not an envelope" });
                var sent = await broker.WaitAsync(TimeSpan.FromSeconds(10));
                // Moves the message into the module queue, where it is read as an envelope.
                broker.MoveTo(sent.MessageHandle, module);

                // The failed read throws an exception that carries the handle of the poisoned
                // message, and the handler needs that handle.
                var poisoned = await Assert.ThrowsAsync<PoisonedMessageException<MsmqMessageHandle>>(() => module.PeekAsync<MessageEnvelope>(TimeSpan.FromSeconds(10)));
                await handler.HandleAsync(poisoned.PoisonedMessageHandle, false, CancellationToken.None);

                // A zero wait that times out shows the module queue is now empty.
                Assert.True((await module.WaitAsync(TimeSpan.Zero)).IsTimedOut);
                Assert.Equal(poisoned.PoisonedMessageHandle, (await poison.WaitAsync(TimeSpan.FromSeconds(10))).MessageHandle);
                // The handle is no longer in the module queue, so removing it there fails.
                Assert.False(module.TryRemove(poisoned.PoisonedMessageHandle));
            }
        }
    }
}
