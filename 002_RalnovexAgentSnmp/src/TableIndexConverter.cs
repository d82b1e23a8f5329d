using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Ralnovex.Agent.Snmp
{
	///<summary>
	///Converts an snmp index to a target type. E.g., a lexicographical index to an IPAddress.
	///</summary>
	internal sealed class TableIndexConverter : ITableIndexConverter
	{
		/// <summary>
		/// Scalar targets use only index[0]. Convert refuses multi-part indexes for these types, so
		/// the other parts are never silently dropped.
		/// </summary>
		private static readonly Dictionary<Type, Func<uint[], object>> indexConverters =
			new Dictionary<Type, Func<uint[], object>>
			{
				{typeof(uint[]), index => index},
				{typeof(Int32[]), index => index.Select(System.Convert.ToInt32).ToArray()},
				{typeof(byte[]), index => index.Select(System.Convert.ToByte).ToArray()},
				{typeof(Int64[]), index => index.Select(System.Convert.ToInt64).ToArray()},
				{typeof(UInt64[]), index => index.Select(System.Convert.ToUInt64).ToArray()},
				{typeof(uint), index => index[0]},
				{typeof(Int32), index => System.Convert.ToInt32(index[0])},
				{typeof(byte), index => System.Convert.ToByte(index[0])},
				{typeof(long), index => System.Convert.ToInt64(index[0])},
				{typeof(ulong), index => System.Convert.ToUInt64(index[0])},
				{typeof(PhysicalAddress), index => new PhysicalAddress(index.Select(System.Convert.ToByte).ToArray())},
				{typeof(IPAddress), index => new IPAddress(index.Take(4).Select(System.Convert.ToByte).ToArray())}
			};

		/// <summary>
		/// Determines whether this instance can convert a type.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <returns><c>true</c> if this instance can convert to the specified type; otherwise, <c>false</c>.</returns>
		public bool CanConvertTo(Type type) => indexConverters.ContainsKey(type);

		/// <summary>
		/// Converts the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <param name="type">The type.</param>
		/// <returns>The converted index.</returns>
		/// <exception cref="System.ArgumentNullException"><paramref name="index"/> is <see langword="null" />.</exception>
		/// <exception cref="System.NotSupportedException">Either the type is not supported, the index is not compatible with the type.</exception>
		/// <exception cref="System.ArgumentException">The index is zero-length.</exception>
		/// <exception cref="System.ArgumentNullException"><paramref name="type"/> is <see langword="null" />.</exception>
		public object Convert(uint[] index, Type type)
		{
			if (index == null)
			{
				throw new ArgumentNullException("index");
			}

			// The empty check runs before the converters because scalar converters read index[0]
			// and would otherwise throw IndexOutOfRangeException.
			if (index.Length == 0)
			{
				throw new ArgumentException("The index cannot be zero-length.", "index");
			}

			if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			// Only arrays, MAC addresses and IP addresses may span several sub-identifiers. Every
			// other type needs exactly one, so an index like 3.4 fails for an int instead of being
			// truncated to 3.
			if (
				!type.IsArray
				&& type != typeof(PhysicalAddress)
				&& type != typeof(IPAddress)
				&& index.Length != 1)
			{
				var message = string.Format(
					"The index cannot be converted to type '{0}' because the index length is {1} when it must be 1.",
					type,
					index.Length);
				throw new NotSupportedException(message);
			}

			Func<uint[], object> func;
			// The length check above passes for any array type. Unsupported arrays, such as
			// short[], are rejected here instead.
			if (!indexConverters.TryGetValue(type, out func))
			{
				throw new NotSupportedException("Unable to map index to type, it is not currently supported: " + type);
			}

			return func(index);
		}
	}
}
