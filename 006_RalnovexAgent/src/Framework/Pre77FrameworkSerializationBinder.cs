/*
 * Lets the serializer read and write type names in the Pre77 form, where framework types belong to
 * an assembly named Ralnovex.Agent.Framework at version 1.0.0.0. When reading, BindToType
 * redirects that assembly name to the executing assembly and resolves the type through
 * Type.GetType, with a resolver that does the same for names nested in generic arguments. The
 * resolved type then goes through MessageSerializationBinder.CheckType. When writing, BindToName
 * rebuilds names for framework sub-namespace types and for generics, recursing into their
 * arguments, and otherwise leaves naming to the base binder.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security;
using System.Text;

namespace Ralnovex.Agent.Framework
{
    public sealed class Pre77FrameworkSerializationBinder : SerializationBinder
    {
        private const string AgentFrameworkNamespacePrefix = "Ralnovex.Agent.Framework.";

        private const string Pre77AgentFrameworkAssemblyName = "Ralnovex.Agent.Framework";

        public const string Pre77AgentFrameworkAssemblyFullName = "Ralnovex.Agent.Framework, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";

        /// <summary>
        /// A single shared instance is enough because the binder keeps no state.
        /// </summary>
        private static readonly Pre77FrameworkSerializationBinder instance = new Pre77FrameworkSerializationBinder();

        public static Pre77FrameworkSerializationBinder Instance => instance;

        public static Type GetTypeFromPre77Name(string typeName, bool throwOnError)
        {
            return Type.GetType(typeName, GetAssemblyFromPre77Name, null, throwOnError);
        }

        private static Assembly GetAssemblyFromPre77Name(AssemblyName assemblyName)
        {
            // This is an ordinal, exact match on the simple name; any other assembly is loaded
            // normally by its full name.
            if (assemblyName.Name.Equals(Pre77AgentFrameworkAssemblyName, StringComparison.Ordinal))
            {
                return Assembly.GetExecutingAssembly();
            }

            return Assembly.Load(assemblyName);
        }

        public override Type BindToType(string assemblyName, string typeName)
        {
            if (assemblyName == null)
            {
                throw new ArgumentNullException(paramName: nameof(assemblyName));
            }

            if (typeName == null)
            {
                throw new ArgumentNullException(paramName: nameof(typeName));
            }

            if (assemblyName.StartsWith(Pre77AgentFrameworkAssemblyName, StringComparison.Ordinal))
            {
                // The name must end there or be followed by a comma or whitespace, so
                // "Ralnovex.Agent.FrameworkX" is not redirected.
                if (assemblyName.Length == Pre77AgentFrameworkAssemblyName.Length || assemblyName[Pre77AgentFrameworkAssemblyName.Length] == ',' || char.IsWhiteSpace(assemblyName[Pre77AgentFrameworkAssemblyName.Length]))
                {
                    assemblyName = Assembly.GetExecutingAssembly().FullName;
                }
            }

            // throwOnError is true, so an unknown type name throws instead of returning null.
            return Common.Messaging.MessageSerializationBinder.CheckType(GetTypeFromPre77Name(typeName + ", " + assemblyName, true));
        }

        public override void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            if (!TryBindToPre77Name(serializedType, out assemblyName, out typeName))
            {
                // The base implementation leaves both names null, which tells the formatter to use
                // its default names.
                base.BindToName(serializedType, out assemblyName, out typeName);
            }
        }

        private static bool TryBindToPre77Name(Type serializedType, out string assemblyName, out string typeName)
        {
            // The prefix ends with a dot, so only sub-namespaces match, e.g.
            // Ralnovex.Agent.Framework.ServiceProcess; a type directly in Ralnovex.Agent.Framework
            // does not.
            if (serializedType.Namespace != null && serializedType.Namespace.StartsWith(AgentFrameworkNamespacePrefix))
            {
                assemblyName = Pre77AgentFrameworkAssemblyFullName;
            }
            else if (serializedType.IsGenericType)
            {
                // A generic type from any other assembly keeps its real assembly name but still
                // has its type arguments rewritten below.
                assemblyName = serializedType.Assembly.FullName;
            }
            else
            {
                assemblyName = null;
                typeName = null;
                return false;
            }

            if (serializedType.IsGenericType)
            {
                // IComponent`1[[Ralnovex.Agent.Framework.CrashMonitor.CrashDetectionRequest, Ralnovex.Agent.Framework, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]], Ralnovex.Agent.Framework, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null

                var typeNameBuilder = new StringBuilder();

                if (serializedType.Namespace != null)
                {
                    typeNameBuilder.Append(serializedType.Namespace);
                    typeNameBuilder.Append(Type.Delimiter);
                }

                typeNameBuilder.Append(serializedType.Name);
                typeNameBuilder.Append('[');

                Type[] argumentTypes = serializedType.GetGenericArguments();
                // Every generic type has at least one argument or parameter, so index 0 exists.
                AppendGenericTypeArgument(typeNameBuilder, argumentTypes[0]);

                for (int i = 1; i < argumentTypes.Length; i++)
                {
                    typeNameBuilder.Append(',');
                    AppendGenericTypeArgument(typeNameBuilder, argumentTypes[i]);
                }

                typeNameBuilder.Append(']');

                typeName = typeNameBuilder.ToString();
            }
            else
            {
                // A non-generic name needs no rewriting; only the assembly part changes.
                typeName = serializedType.FullName;
            }

            return true;
        }

        private static void AppendGenericTypeArgument(StringBuilder typeNameBuilder, Type genericArgumentType)
        {
            if (TryBindToPre77Name(genericArgumentType, out var assemblyName, out var typeName))
            {
                // Each argument is written as [FullTypeName, AssemblyName], and the recursion
                // rewrites arguments that are themselves generic in the same way.
                typeNameBuilder.Append('[').Append(typeName).Append(", ").Append(assemblyName).Append(']');
            }
            else
            {
                // Arguments that fit neither case keep their assembly-qualified name unchanged.
                typeNameBuilder.Append('[').Append(genericArgumentType.AssemblyQualifiedName).Append(']');
            }
        }
    }
}
