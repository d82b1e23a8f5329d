/*
 * Wraps messages in envelopes addressed to any gateway under this module's name and routes them
 * through the module context's router manager. Send(object) names the destination after the
 * message's runtime type. Send(string) sends an envelope with no content, using the trimmed action
 * as the destination name and an optional time to live. Both paths end in the private Send, which
 * routes the envelope and logs its destination.
 */
using Ralnovex.Agent.Messaging;
using Ralnovex.Agent.Messaging.Serialisation;

using log4net;

using System;
using System.Reflection;

namespace Ralnovex.Agent.Modules.NetFlow
{
   internal sealed class Gateway : IGateway
   {
      private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      private readonly Framework.Modules.ModuleContext context;

      public Gateway(Framework.Modules.ModuleContext context)
      {
         if (context == null)
         {
            throw new ArgumentNullException(nameof(context));
         }

         this.context = context;
      }

      public void Send(object message)
      {
         if (message == null)
         {
            throw new ArgumentNullException(nameof(message));
         }

         Type type = message.GetType();

         // The message's runtime type is given to the envelope and reused as the last part of the
         // destination, so each message class has its own address.
         IMessageEnvelope messageEnvelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope(message, type, (IMessageSerialiser)null);
         {
            messageEnvelope.Header.Destination = AgentUri.CreateGatewayUri(GatewayName.Any, this.context.ModuleName, type.Name);
         }

         this.Send(messageEnvelope);
      }

      public void Send(string action, TimeSpan? timeToLive = null)
      {
         if (action == null)
         {
            throw new ArgumentNullException(nameof(action));
         }
         // Null gets ArgumentNullException, while empty or whitespace-only text gets
         // ArgumentException.
         if (string.IsNullOrWhiteSpace(action))
         {
            throw new ArgumentException("'action' cannot be a whitespace string.", nameof(action));
         }

         IMessageEnvelope messageEnvelope = MessageEnvelopeFactory.Default.CreateMessageEnvelope((object)null, (IMessageSerialiser)null);
         {
            // The action is trimmed, so "  Ping " and "Ping" reach the same destination.
            messageEnvelope.Header.Destination = AgentUri.CreateGatewayUri(GatewayName.Any, this.context.ModuleName, action.Trim());
            messageEnvelope.Header.TimeToLive = timeToLive;
         }

         this.Send(messageEnvelope);
      }

      private void Send(IMessageEnvelope message)
      {
         this.context.RouterManager.GetRouter(message)
                                   .RouteAsync(message);

         Gateway.log.InfoFormat("Sent message to gateway: {0}", message.Header.Destination);
      }
   }
}
