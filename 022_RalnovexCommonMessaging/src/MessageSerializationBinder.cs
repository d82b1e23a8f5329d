using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ralnovex.Common.Messaging
{
    /// <summary>
    /// Binds the types that a binary message body names, and refuses any type that is neither the
    /// program's own, a collection, an exception nor plain framework data, so that a message
    /// cannot make the formatter build an arbitrary object.
    /// </summary>
    public sealed class MessageSerializationBinder : SerializationBinder
    {
        public static readonly MessageSerializationBinder Default = new MessageSerializationBinder();

        private static readonly string[] CollectionNamespaces = { "System.Collections", "System.Collections.Generic", "System.Collections.ObjectModel" };

        public override Type BindToType(string assemblyName, string typeName)
        {
            return CheckType(Type.GetType(typeName + ", " + assemblyName, true));
        }

        /// <summary>
        /// Returns the type when a message may hold it, or throws.
        /// </summary>
        public static Type CheckType(Type type)
        {
            if (!IsAllowed(type))
            {
                throw new SerializationException($"The type '{type.AssemblyQualifiedName}' may not be read from a message.");
            }

            return type;
        }

        private static bool IsAllowed(Type type)
        {
            if (type.HasElementType)
            {
                return IsAllowed(type.GetElementType());
            }

            if (type.IsGenericType && !type.GetGenericArguments().All(IsAllowed))
            {
                return false;
            }

            string assemblyName = type.Assembly.GetName().Name;
            return assemblyName.StartsWith("Ralnovex.", StringComparison.Ordinal) || assemblyName == "TorteTro"
                || type.IsEnum || typeof(Exception).IsAssignableFrom(type)
                || (type.Assembly == typeof(object).Assembly && (type.IsValueType || type == typeof(string) || type == typeof(object)) && type.Namespace == "System")
                || type == typeof(Version) || type == typeof(Uri)
                || (CollectionNamespaces.Contains(type.Namespace) && !typeof(Delegate).IsAssignableFrom(type));
        }
    }
}
