/*
 * Hands each incoming envelope to the child modules registered for it and passes lifecycle calls
 * on to those children. The constructor registers every child with a HandlerSelector, which
 * matches by destination action and by content type. Handle asks the selector for matches, sets
 * the Message property on each AgentMessageHandler (direct or wrapped), invokes it and then
 * disposes the envelope. Initialize, Wait and Dispose call the base first and then each child in
 * list order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Ralnovex.Agent.Framework.Modules.Messages;
using Ralnovex.Agent.Messaging;

namespace Ralnovex.Agent.Framework.Modules
{
    [DebuggerNonUserCode]
    public class DelegatingAgentMessageHandler : AgentMessageHandler
    {
        readonly IList<IAgentModule> handlers;
        bool disposed;
        readonly HandlerSelector selector;

        public DelegatingAgentMessageHandler(IList<IAgentModule> handlers)
        {
            this.handlers = handlers ?? throw new ArgumentNullException("handlers");
            selector = new HandlerSelector();
            selector.Add(handlers);
        }

        public override void Handle(IMessageEnvelope message, CancellationToken cancellationToken)
        {
            base.Handle(message, cancellationToken);
            // ToList runs the selector's lazy iterator once, so the count check and the loop see
            // the same result. At most two handlers come back: one matched by action and one by
            // type.
            List<IMessageHandler> selectedHandlers = selector.GetHandlers(message).ToList();
            if (selectedHandlers.Count == 0)
            {
                throw new ProtocolException("Unrecognized message type: " + message.Header.Destination);
            }

            foreach (IMessageHandler handler in selectedHandlers)
            {
                AgentMessageHandler agentHandler;
                // A SelectorMessageHandler wraps a method of another handler, so Message is set on
                // the wrapped Handler rather than on the wrapper.
                SelectorMessageHandler messageHandler = handler as SelectorMessageHandler;
                if (messageHandler != null)
                {
                    agentHandler = messageHandler.Handler as AgentMessageHandler;
                }
                else
                {
                    agentHandler = handler as AgentMessageHandler;
                }

                if (agentHandler != null)
                {
                    agentHandler.Message = message;
                }

                // Handlers run in turn on the calling thread. If one throws, the later ones are
                // skipped and the envelope is not disposed.
                handler.Handle(message, cancellationToken);
            }
            // The envelope is disposed only after every selected handler has returned.
            message.Dispose();
        }

        public override void Initialize(ModuleContext context)
        {
            base.Initialize(context);
            foreach (IAgentModule handler in handlers)
            {
                handler.Initialize(context);
            }
        }

        public override void Wait()
        {
            base.Wait();
            foreach (IAgentModule message in handlers)
            {
                message.Wait();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!disposed)
            {
                if (disposing)
                {
                    // Only children that implement IDisposable are disposed. The disposed flag
                    // prevents a second Dispose from disposing them again.
                    foreach (IDisposable disposable in handlers.OfType<IDisposable>())
                    {
                        disposable.Dispose();
                    }
                }

                disposed = true;
            }
        }
    }
}
