using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Ralnovex.Driver
{
	/// <summary>
	///     Binds the type names of device JSON, and refuses any type that is neither the drivers' own, a collection nor
	///     plain framework data, so that the JSON cannot make the serializer build an arbitrary object.
	/// </summary>
	internal sealed class DeviceSerializationBinder : DefaultSerializationBinder
	{
		private static readonly string[] CollectionNamespaces = { "System.Collections.Generic", "System.Collections.ObjectModel" };

		public override Type BindToType(string assemblyName, string typeName)
		{
			var type = base.BindToType(assemblyName, typeName);
			if (!IsAllowed(type))
			{
				throw new JsonSerializationException($"The type '{type.AssemblyQualifiedName}' may not be read from device JSON.");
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

			return type.Assembly.GetName().Name.StartsWith("Ralnovex.", StringComparison.Ordinal) || type.IsEnum
				|| (type.Assembly == typeof(object).Assembly && (type.IsValueType || type == typeof(string) || type == typeof(object)) && type.Namespace == "System")
				|| CollectionNamespaces.Contains(type.Namespace);
		}
	}
}
