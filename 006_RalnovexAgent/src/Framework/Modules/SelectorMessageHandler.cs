/*
 * Adapts one method of a handler object, with the shape (message, CancellationToken), into an
 * IMessageHandler that is called through reflection. The constructor checks the signature and
 * records the first parameter's type as MessageType. Handle passes the raw envelope when that type
 * is IMessageEnvelope, and otherwise passes the envelope's deserialized content.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Ralnovex.Agent.Framework.Modules.Messages;
using Ralnovex.Agent.Messaging;

namespace Ralnovex.Agent.Framework.Modules
{
    [DebuggerNonUserCode]
    internal sealed class SelectorMessageHandler : IMessageHandler
    {
        public SelectorMessageHandler(MethodInfo method, IMessageHandler handler)
        {
            if (method == null) throw new ArgumentNullException("method");
            if (handler == null) throw new ArgumentNullException("handler");

            ParameterInfo[] parameters = method.GetParameters();
            // Only the parameter count and the second parameter's type are checked. Any type is
            // accepted as the first parameter.
            if (parameters.Length != 2) throw new ArgumentException("method does not have a valid signature.", "method");

            MessageType = parameters[0].ParameterType;
            Type parameterType = parameters[1].ParameterType;
            if (parameterType != typeof (CancellationToken))
            {
                throw new ArgumentException("method does not have a valid signature. Expected second parameter type: " + typeof (CancellationToken).Name + " Actual: " + parameterType.Name);
            }

            Handler = handler;
            Method = method;
        }

        public IMessageHandler Handler { get; private set; }
        public Type MessageType { get; private set; }
        public MethodInfo Method { get; private set; }

        public void Handle(IMessageEnvelope message, CancellationToken cancellationToken)
        {
            if (message == null) throw new ArgumentNullException();
            object messageContent = GetMessageContent(message);
            // MethodInfo.Invoke wraps an exception thrown inside the target method in a
            // TargetInvocationException.
            Method.Invoke(Handler, new[] {messageContent, cancellationToken});
        }

        private object GetMessageContent(IMessageEnvelope message)
        {
            // The comparison is exact, so a parameter of any other type, even a related one,
            // receives the result of Read instead of the envelope.
            if (MessageType == typeof(IMessageEnvelope))
            {
                return message;
            }
            object messageContent = message.Read();
            return messageContent;
        }
    }
}
