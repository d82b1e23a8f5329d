using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using Lextm.SharpSnmpLib;

namespace Ralnovex.Agent.Snmp
{
	///<summary>
	///Converts between SNMP types
	///</summary>
	internal static class TableConverter
	{
		/// <summary>
		/// Maps each supported index property type to a builder from raw sub-identifiers.
		/// IsIndexTypeSuppported is answered from these keys only, not from ConvertIndex.
		/// </summary>
		private static readonly Dictionary<Type, Func<uint[], object>> indexConverters =
			new Dictionary<Type, Func<uint[], object>>
			{
				{typeof(uint[]), index => index},
				{typeof(Int32[]), index => index.Select(Convert.ToInt32).ToArray()},
				{typeof(byte[]), index => index.Select(Convert.ToByte).ToArray()},
				{typeof(Int64[]), index => index.Select(Convert.ToInt64).ToArray()},
				{typeof(UInt64[]), index => index.Select(Convert.ToInt64).ToArray()},
				{typeof(uint), index => index[0]},
				{typeof(Int32), index => Convert.ToInt32(index[0])},
				{typeof(byte), index => Convert.ToByte(index[0])},
				{typeof(long), index => Convert.ToInt64(index[0])},
				{typeof(ulong), index => Convert.ToUInt64(index[0])},
				{typeof(PhysicalAddress), index => new PhysicalAddress(index.Select(Convert.ToByte).ToArray())},
				{typeof(IPAddress), index => new IPAddress(index.Select(Convert.ToByte).ToArray())}
			};

		/// <summary>
		/// Maps a .NET value type to the SNMP data type used in write requests. A key must be the
		/// exact runtime type, so derived or nullable types are not found.
		/// </summary>
		private static readonly Dictionary<Type, Func<object, ISnmpData>> valueConverters = new Dictionary
			<Type, Func<object, ISnmpData>>
		{
			{typeof(bool), value => (bool) value ? new Integer32(1) : new Integer32(2)},
			{typeof(int), value => new Integer32((int) value)},
			{typeof(uint), value => new Counter32((uint) value)},
			{typeof(ulong), value => new Counter64((ulong) value)},
			{typeof(IPAddress), value => new IP(value.ToString())},
			{typeof(TimeSpan), value => new TimeTicks((TimeSpan) value)},
			{typeof(string), value => new OctetString((string) value)}
		};

		///<summary>
		///Converts an SNMP variable value to a .NET value
		///<para>The underlying SNMP data type will be coerced to the target property's type.</para>
		///</summary>
		///<param name="data">The data that will be converted to a new value for the property.</param>
		///<param name="property">The value of the property will be converted to this type.</param>
		///<returns>The converted value that will be set on the property.</returns>
		///<exception cref="ArgumentNullException">A null property or a null data is passed.</exception>
		///<exception cref="NotSupportedException">The OID type is not compatible with the property's type.</exception>
		public static object ConvertData(ISnmpData data, PropertyInfo property)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}

			if (property == null)
			{
				throw new ArgumentNullException("property");
			}

			switch (data.TypeCode)
			{
				case SnmpType.Integer32:
					if (property.PropertyType.IsEnum)
					{
						// Enums are built from the raw integer with no range check. An integer the
						// enum does not define still produces a value, with no exception.
						return Enum.ToObject(property.PropertyType, data.ToInt32());
					}

					// boolean is a special case
					if (property.PropertyType == typeof(bool))
					{
						return data.ToBoolean();
					}

					// Convert.ChangeType cannot target Nullable<int>, so int? is handled
					// separately before the general path.
					if (property.PropertyType == typeof(int?))
					{
						return data.ToInt32();
					}

					// A value that does not fit the property type, such as 300 for a byte, throws
					// OverflowException. A type that is not IConvertible throws
					// InvalidCastException.
					return Convert.ChangeType(data.ToInt32(), property.PropertyType);
				case SnmpType.Null:
					return null;
				case SnmpType.OctetString:
					return ConvertData((OctetString) data, property);
				case SnmpType.Counter32:
				case SnmpType.Gauge32:
					// Counter32 and Gauge32 are both unsigned. A uint value above int.MaxValue
					// makes an int property throw OverflowException.
					return Convert.ChangeType(data.ToUInt32(), property.PropertyType);
				case SnmpType.Counter64:
					return Convert.ChangeType(((Counter64) data).ToUInt64(), property.PropertyType);
				case SnmpType.IPAddress:
					return ConvertData((IP) data, property);
				case SnmpType.ObjectIdentifier:
					return ConvertData((ObjectIdentifier) data, property);
				case SnmpType.TimeTicks:
					return ConvertData((TimeTicks) data, property);
				case SnmpType.EndMarker:
				case SnmpType.Sequence:
				case SnmpType.Opaque:
				case SnmpType.NetAddress:
				case SnmpType.NoSuchObject:
				case SnmpType.NoSuchInstance:
				case SnmpType.EndOfMibView:
				case SnmpType.GetRequestPdu:
				case SnmpType.GetNextRequestPdu:
				case SnmpType.ResponsePdu:
				case SnmpType.SetRequestPdu:
				case SnmpType.TrapV1Pdu:
				case SnmpType.GetBulkRequestPdu:
				case SnmpType.InformRequestPdu:
				case SnmpType.TrapV2Pdu:
				case SnmpType.ReportPdu:
				case SnmpType.Unknown:
					// Exceptions, PDUs and other composite types are rejected outright. Only
					// scalar value types are mapped.
					throw new NotSupportedException("Unable to map type, it is not currently supported: " + data.TypeCode);
			}

			// This is reached only for a TypeCode that none of the cases above lists.
			throw new InvalidEnumArgumentException("Unable to map type: " + data.TypeCode);
		}

		///<summary>
		///Converts a value to a uint[] index. An index is a list or regular tuple.
		///</summary>
		///<remarks>
		///For example, "D.C.E" is the index part of "1.2.3.4.5.6.7.8.9.10.11.12.A.B.C.D.C.E".
		///</remarks>
		///<param name="value">The index value that will be converted.</param>
		///<returns>The converted index.</returns>
		///<exception cref="ArgumentNullException">A null value is passed.</exception>
		///<exception cref="NotSupportedException">The type is not supported.</exception>
		public static uint[] ConvertIndex(object value)
		{
			if (value == null)
			{
				throw new ArgumentNullException();
			}

			uint[] index;

			Type type = value.GetType();
			// The primitive check comes first so that boxed numbers take this path. Arrays other
			// than uint[] are not primitive and fall through to the checks below.
			if (type.IsPrimitive && (value is IConvertible))
			{
				// Any primitive index is reduced to a single sub-identifier. A negative int or a
				// value above uint.MaxValue makes ToUInt32 throw OverflowException. A bool becomes
				// 0 or 1.
				index = new[] {((IConvertible) value).ToUInt32(null)};
			}
			else if (value is uint[])
			{
				index = (uint[]) value;
			}
			else if (value is PhysicalAddress)
			{
				// Each MAC byte becomes one sub-identifier. For example, 00-1A-2B-3C-4D-5E becomes
				// 0.26.43.60.77.94.
				index = ((PhysicalAddress) value).GetAddressBytes().Select(Convert.ToUInt32).ToArray();
			}
			else if (value is IPAddress)
			{
				index = ((IPAddress) value).GetAddressBytes().Select(Convert.ToUInt32).ToArray();
			}
			else if (value is int[] || value is byte[] || value is long[] || value is ulong[])
			{
				index = ((Array) value).Cast<object>().Select(Convert.ToUInt32).ToArray();
			}
			else
			{
				throw new NotSupportedException("Cannot convert index of type: " + type);
			}

			return index;
		}


		///<summary>
		///Converts the value to an implementing SnmpData type, i.e. OctetString, Integer32, Counter32, and so on.
		///</summary>
		///<remarks>
		///Enums are converted according to their underlying type.
		///</remarks>
		///<param name="value">The value that will be converted to an SnmpData instance.</param>
		///<returns>A new SnmpData instance having the value of the argument.</returns>
		///<exception cref="ArgumentNullException">A null value is passed.</exception>
		///<exception cref="NotSupportedException">The value type is not supported.</exception>
		public static ISnmpData ConvertValue(object value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			Type type = value.GetType();
			if (type.IsEnum)
			{
				// An enum is written as its underlying type. An int-backed enum becomes Integer32,
				// and a uint-backed enum becomes Counter32. Enums backed by byte, short or long
				// have no converter, so they throw NotSupportedException.
				type = type.GetEnumUnderlyingType();
			}

			Func<object, ISnmpData> func;
			if (!valueConverters.TryGetValue(type, out func))
			{
				throw new NotSupportedException("Conversion from type is not supported: " + type);
			}

			return func(value);
		}

		///<summary>
		///Determines whether a type can be converted to an Snmp index.
	    ///<para>Supported types include primitives, arrays of primitives, <see cref="PhysicalAddress"/>.</para>
		///</summary>
		///<param name="type">A type which may be supported for index conversion.</param>
		///<returns>True if the type can be converted to an index, false if it cannot with TableIndexConverter.</returns>
	    ///<exception cref="ArgumentNullException"><paramref name="type"/> is <see langword="null"/>.</exception>
		public static bool IsIndexTypeSuppported(Type type) => indexConverters.ContainsKey(type);

		private static object ConvertData(IP data, PropertyInfo property)
		{
			if (property.PropertyType == typeof(IPAddress))
			{
				return data.ToIPAddress();
			}

			if (property.PropertyType == typeof(string))
			{
				return data.ToString();
			}

			if (property.PropertyType == typeof(byte[]))
			{
				return data.ToIPAddress().GetAddressBytes();
			}

			throw new InvalidCastException("Cannot convert IP to " +
				property.PropertyType + " for property " + property.Name);
		}

		private static object ConvertData(ObjectIdentifier data, PropertyInfo property)
		{
			if (property.PropertyType == typeof(string))
			{
				return data.ToString();
			}

			if (property.PropertyType == typeof(uint[]))
			{
				return data.ToNumerical();
			}

			throw new InvalidCastException("Cannot convert ObjectIdentifier to " +
				property.PropertyType + " for property " + property.Name);
		}

		private static object ConvertData(OctetString data, PropertyInfo property)
		{
			if (property.PropertyType == typeof(string))
			{
				// Devices often pad fixed-size text fields with NUL characters, so trailing NULs
				// are trimmed from the string. A value of "eth0\0\0" maps to "eth0". Only trailing
				// NULs are removed; embedded ones stay.
				return data.ToString().TrimEnd(default(char));
			}

			if (property.PropertyType == typeof(byte[]))
			{
				return data.GetRaw();
			}

			if (property.PropertyType == typeof(PhysicalAddress))
			{
				return data.ToPhysicalAddress();
			}

			throw new InvalidCastException("Cannot convert OctetString to " +
				property.PropertyType + " for property " + property.Name);
		}

		private static object ConvertData(TimeTicks data, PropertyInfo property)
		{
			if (property.PropertyType == typeof(string))
			{
				return data.ToString();
			}

			if (property.PropertyType == typeof(uint))
			{
				return data.ToUInt32();
			}

			if (property.PropertyType == typeof(int))
			{
				// Convert.ToInt32 throws OverflowException for tick counts above int.MaxValue.
				return Convert.ToInt32(data.ToUInt32());
			}

			if (property.PropertyType == typeof(ulong))
			{
				return Convert.ToUInt64(data.ToUInt32());
			}

			if (property.PropertyType == typeof(long))
			{
				return Convert.ToInt64(data.ToUInt32());
			}

			if (property.PropertyType == typeof(TimeSpan))
			{
				return data.ToTimeSpan();
			}

			throw new InvalidCastException("Cannot convert TimeTicks to " +
				property.PropertyType + " for property " + property.Name);
		}
	}
}
