using Ralnovex.Agent.Framework.Modules.Messages;
using Ralnovex.Agent.Framework.Routers;
using Ralnovex.Agent.Messaging;
using System;

namespace Ralnovex.Agent.Framework.Modules {
    /// <summary>
    /// Intercepts an incoming <see cref="TestMessage"/>.
    /// </summary>
    /// <remarks><para>
    /// The message is returned to its source to confirm that a message is able
    /// to be routed through the configuration tree to in the gateway instance.
    /// </para></remarks>
    public class TestMessageInterceptor : IMessageInterceptor {
        private readonly IRouterManager routerManager;

        public TestMessageInterceptor(IRouterManager routerManager) {
            this.routerManager = routerManager ?? throw new ArgumentNullException(nameof(routerManager));
        }

        public bool Intercept(IMessageEnvelope message) {
            if (message == null) {
                throw new ArgumentNullException(nameof(message));
            }
            // Returning false leaves any message that is not a test message for the next
            // interceptor; only test messages are consumed here.
            if (!MessageEnvelopeFactory.Default.HasContentType<TestMessage>(message)) {
                return false;
            }

            var testMessage = MessageEnvelopeFactory.Default.ReadContentAs<TestMessage>(message);
            testMessage.Result = true;

            var result = MessageEnvelopeFactory.Default.CreateMessageEnvelope(testMessage);
            // Source and destination are swapped so the reply travels back along the route the
            // test message arrived by.
            result.Header.Destination = message.Header.Source;
            result.Header.Source = message.Header.Destination;

            var router = routerManager.GetRouter(result);
            // The routing task is not awaited, so routing failures never surface from this method
            // and the original envelope is disposed before delivery completes.
            router.RouteAsync(result);

            message.Dispose();
            return true;
        }
    }
}
