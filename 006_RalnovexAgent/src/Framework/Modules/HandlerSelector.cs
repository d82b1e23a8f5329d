/*
 * Finds the handlers for a message using two lookup tables, one keyed by destination action and
 * one by content type. Add reads KnownMessageAction and KnownMessageType attributes from the
 * handler's class through TypeDescriptor, and from its public instance methods through reflection.
 * A class-level attribute registers the handler itself, while a method-level one registers a
 * SelectorMessageHandler that wraps that method. A missing action or type, a wrong first parameter
 * or a duplicate key throws InvalidOperationException during registration. GetHandlers yields at
 * most one match per table, the action match first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Ralnovex.Agent.Framework.Modules.Messages;
using Ralnovex.Agent.Messaging;

namespace Ralnovex.Agent.Framework.Modules
{
    public sealed class HandlerSelector
    {
        /// <summary>
        /// Actions compare with OrdinalIgnoreCase, so "Ping" and "ping" are the same key;
        /// registering the second fails as a duplicate.
        /// </summary>
        readonly Dictionary<string, IMessageHandler> messageActions;
        /// <summary>
        /// Keys are exact types: a handler registered for a base type does not match a derived
        /// content type.
        /// </summary>
        readonly Dictionary<Type, IMessageHandler> messageTypes;

        public HandlerSelector()
        {
            messageActions = new Dictionary<string, IMessageHandler>(StringComparer.OrdinalIgnoreCase);
            messageTypes = new Dictionary<Type, IMessageHandler>();
        }

        public void Add(IMessageHandler handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            // Action entries are added before type entries. If a type entry then fails, the action
            // entries already added stay in the table.
            AddActionHandlers(handler);
            AddTypeHandlers(handler);
        }

        public void Add(IEnumerable<IMessageHandler> handlers)
        {
            if (handlers == null)
            {
                throw new ArgumentNullException("handlers");
            }

            // Null entries are skipped silently, while the single-handler Add throws on null.
            // Registration stops at the first handler that throws, and handlers added before it
            // stay registered.
            foreach (IMessageHandler handler in handlers.Where(m => m != null))
            {
                Add(handler);
            }
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the result is enumerated. A handler
        /// registered under both an action and a type comes back twice. For example, a class marked
        /// with action "x" and type T receives action "x" with T content twice.
        /// </summary>
        public IEnumerable<IMessageHandler> GetHandlers(IMessageEnvelope message)
        {
            IMessageHandler handler;
            if (message.Header.Destination != null
                && message.Header.Destination.Action != null)
            {
                if (messageActions.TryGetValue(message.Header.Destination.Action, out handler))
                {
                    yield return handler;
                }
            }

            Type contentType;
            // If the envelope factory cannot resolve a content type, only an action match can be
            // returned.
            if (MessageEnvelopeFactory.Default.TryGetContentType(message, out contentType))
            {
                if (messageTypes.TryGetValue(contentType, out handler))
                {
                    yield return handler;
                }
            }
        }

        void AddActionHandlers(IMessageHandler handler)
        {
            Type type = handler.GetType();
            // Class-level attributes are read through TypeDescriptor, which relies on each
            // attribute's TypeId to tell instances apart.
            IEnumerable<KnownMessageActionAttribute> messageActions = GetKnownMessageActions(handler);
            foreach (KnownMessageActionAttribute messageAction in messageActions)
            {
                if (string.IsNullOrEmpty(messageAction.Action))
                {
                    throw new InvalidOperationException("KnownMessageActionAttribute has been specified on a class without an action: " + type);
                }

                AddHandler(messageAction.Action, handler);
            }

            // GetMethods with Instance and Public also returns public methods inherited from base
            // classes, so attributed base methods register too.
            IEnumerable<MethodInfo> methods = GetMethods(handler);
            foreach (MethodInfo method in methods)
            {
                IEnumerable<KnownMessageActionAttribute> messageActionMethods = GetKnownMessageActions(method);
                foreach (KnownMessageActionAttribute messageAction in messageActionMethods)
                {
                    if (string.IsNullOrEmpty(messageAction.Action))
                    {
                        throw new InvalidOperationException("KnownMessageActionAttribute has been specified on a method without an action: " + FormatMethodName(method, type));
                    }

                    SelectorMessageHandler selectorHandler;
                    try
                    {
                        selectorHandler = new SelectorMessageHandler(method, handler);
                    }
                    catch (ArgumentException ex)
                    {
                        // The ArgumentException from the wrapper's constructor is rethrown as
                        // InvalidOperationException with the same text but no inner exception.
                        throw new InvalidOperationException(ex.Message);
                    }

                    // A method bound to an action must take IMessageEnvelope as its message type;
                    // any other type is rejected here.
                    if (selectorHandler.MessageType != typeof(IMessageEnvelope))
                    {
                        throw new InvalidOperationException("First parameter must be of type IMessageEnvelope: " + FormatMethodName(method, type));
                    }

                    AddHandler(messageAction.Action, selectorHandler);
                }
            }
        }

        void AddHandler(string action, IMessageHandler handler)
        {
            try
            {
                // Dictionary.Add throws ArgumentException on a duplicate key, which is rethrown
                // with the action name. An action therefore has exactly one handler.
                messageActions.Add(action, handler);
            }
            catch (ArgumentException ex)
            {
                throw new InvalidOperationException("The action already has an associated handler: '" + action + "'", ex);
            }
        }

        void AddHandler(Type type, IMessageHandler handler)
        {
            try
            {
                messageTypes.Add(type, handler);
            }
            catch (ArgumentException ex)
            {
                throw new InvalidOperationException("The message type already has an associated handler: '" + type.Name + "'", ex);
            }
        }

        void AddTypeHandlers(IMessageHandler handler)
        {
            Type type = handler.GetType();
            IEnumerable<KnownMessageTypeAttribute> messageTypes = GetKnownMessageTypes(handler);
            foreach (KnownMessageTypeAttribute messageType in messageTypes)
            {
                // On a class the attribute must name a type, so the parameterless
                // KnownMessageTypeAttribute constructor only works on methods.
                if (messageType.Type == null)
                {
                    throw new InvalidOperationException(typeof(KnownMessageTypeAttribute).Name + " has been specified on a type without specifying a type: " + type);
                }

                AddHandler(messageType.Type, handler);
            }

            IEnumerable<MethodInfo> methods = GetMethods(handler);
            foreach (MethodInfo method in methods)
            {
                IEnumerable<KnownMessageTypeAttribute> messageTypeMethods = GetKnownMessageTypes(method);
                foreach (KnownMessageTypeAttribute messageType in messageTypeMethods)
                {
                    SelectorMessageHandler selectorHandler;
                    try
                    {
                        selectorHandler = new SelectorMessageHandler(method, handler);
                    }
                    catch (ArgumentException ex)
                    {
                        throw new InvalidOperationException(ex.Message);
                    }

                    // On a method the type is optional. Without it, the method's own MessageType
                    // is the key; with it, the named type must equal MessageType.
                    if (messageType.Type != null
                        && messageType.Type != selectorHandler.MessageType)
                    {
                        throw new InvalidOperationException("First parameter must be of type " + messageType.Type.Name + ": " + FormatMethodName(method, type));
                    }

                    AddHandler(selectorHandler.MessageType, selectorHandler);
                }
            }
        }

        static string FormatMethodName(MethodInfo method, Type type)
        {
            // MethodInfo.ToString includes the return type and parameter types, so the message
            // shows the full signature after the class name.
            return type.Name + "::" + method;
        }

        static IEnumerable<MethodInfo> GetMethods(IMessageHandler handler)
        {
            Type type = handler.GetType();
            MethodInfo[] methods = type.GetMethods(BindingFlags.Instance | BindingFlags.Public);
            return methods;
        }

        static IEnumerable<KnownMessageActionAttribute> GetKnownMessageActions(IMessageHandler handler)
        {
            return TypeDescriptor.GetAttributes(handler).OfType<KnownMessageActionAttribute>();
        }

        static IEnumerable<KnownMessageActionAttribute> GetKnownMessageActions(ICustomAttributeProvider attributeProvider)
        {
            // Custom attributes are read with inherit set to true.
            return attributeProvider.GetCustomAttributes(true).OfType<KnownMessageActionAttribute>();
        }

        static IEnumerable<KnownMessageTypeAttribute> GetKnownMessageTypes(IMessageHandler handler)
        {
            return TypeDescriptor.GetAttributes(handler).OfType<KnownMessageTypeAttribute>();
        }

        static IEnumerable<KnownMessageTypeAttribute> GetKnownMessageTypes(ICustomAttributeProvider attributeProvider)
        {
            return attributeProvider.GetCustomAttributes(true).OfType<KnownMessageTypeAttribute>();
        }
    }
}
