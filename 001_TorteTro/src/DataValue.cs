namespace TorteTro
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Net;
    using System.Text;

    /// <summary>
    /// Represents information carried by a template field.
    /// </summary>
    [DebuggerDisplay("{FieldType,nq}: {ToString(),nq}")]
    public struct DataValue : IConvertible
    {
        /// <summary>
        /// The largest number of milliseconds after the Unix epoch that fits in a <see cref="DateTime"/>.
        /// </summary>
        private static readonly double maxDateTimeMilliseconds;

        /// <summary>
        /// The largest number of seconds that fits in a <see cref="TimeSpan"/>.
        /// </summary>
        private static readonly double maxTimeSpanSeconds;

        /// <summary>
        /// The largest number of milliseconds that fits in a <see cref="TimeSpan"/>.
        /// </summary>
        private static readonly double maxTimeSpanMilliseconds;

        /// <summary>
        /// The length of an IPv4 address in bytes.
        /// </summary>
        private const int IPv4AddressLength = 4;

        /// <summary>
        /// The length of an IPv6 address in bytes.
        /// </summary>
        private const int IPv6AddressLength = 16;

        /// <summary>
        /// The length of an EUI-48 MAC address in bytes.
        /// </summary>
        private const int MacAddressEui48Length = 6;

        /// <summary>
        /// The number of microseconds in a millisecond.
        /// </summary>
        private const double MicrosecondsPerMillisecond = 1000d;

        /// <summary>
        /// The number of nanoseconds in a millisecond.
        /// </summary>
        private const double NanosecondsPerMillisecond = 1e+06;

        /// <summary>
        /// The field type associated with the value.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly FieldType fieldType;

        /// <summary>
        /// The raw value in network byte order.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly byte[] rawValue;

        /// <summary>
        /// Initializes static members of the <see cref="DataValue"/> structure.
        /// </summary>
        static DataValue()
        {
            // The minus one keeps AddMilliseconds below DateTime.MaxValue, since the double total
            // can round up to the exact limit and a value at that limit throws instead of
            // converting.
            maxDateTimeMilliseconds = (DateTime.MaxValue - Epoch.Unix).TotalMilliseconds - 1d;
            // The seconds limit is not reduced by one because a whole second is far coarser than
            // the rounding error of the double total.
            maxTimeSpanSeconds = TimeSpan.MaxValue.TotalSeconds;
            // One millisecond is taken off so that TimeSpan.FromMilliseconds never receives the
            // rounded maximum itself, which would overflow.
            maxTimeSpanMilliseconds = TimeSpan.MaxValue.TotalMilliseconds - 1d;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataValue"/> structure.
        /// </summary>
        /// <param name="rawValue">The raw value in network byte order.</param>
        /// <param name="fieldType">The <see cref="FieldType"/> associated with the value.</param>
        /// <exception cref="ArgumentNullException"><paramref name="rawValue"/> is <see langword="null"/>.</exception>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="fieldType"/> is <see cref="FieldType.None"/>.</exception>
        internal DataValue(byte[] rawValue, FieldType fieldType)
        {
            // The array is stored as given without a copy, so later changes to it by the caller
            // show through RawValue and every conversion.
            if (rawValue == null)
            {
                throw new ArgumentNullException(nameof(rawValue));
            }

            // FieldType.None marks an uninitialized field, and no attribute lookup or mapping can
            // be made for it.
            if (fieldType == FieldType.None)
            {
                throw new InvalidEnumArgumentException($"{nameof(fieldType)} is an uninitialized value of {nameof(FieldType)}.{nameof(FieldType.None)}.");
            }

            this.fieldType = fieldType;
            this.rawValue = rawValue;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataValue"/> structure.
        /// </summary>
        /// <param name="value">The value to encapsulate.</param>
        /// <param name="fieldType">The <see cref="FieldType"/> associated with the value.</param>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="fieldType"/> is <see cref="FieldType.None"/>.</exception>
        internal DataValue(bool value, FieldType fieldType)
        {
            if (fieldType == FieldType.None)
            {
                throw new InvalidEnumArgumentException($"{nameof(fieldType)} is an uninitialized value of {nameof(FieldType)}.{nameof(FieldType.None)}.");
            }

            // Booleans are encoded as 1 for true and 2 for false, never 0, which is the rule
            // ToBoolean checks when reading them back.
            this.rawValue = new[] { value ? (byte)0x01 : (byte)0x02 };
            this.fieldType = fieldType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataValue"/> structure.
        /// </summary>
        /// <param name="value">The value to encapsulate.</param>
        /// <param name="fieldType">The <see cref="FieldType"/> associated with the value.</param>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="fieldType"/> is <see cref="FieldType.None"/>.</exception>
        internal DataValue(byte value, FieldType fieldType)
        {
            if (fieldType == FieldType.None)
            {
                throw new InvalidEnumArgumentException($"{nameof(fieldType)} is an uninitialized value of {nameof(FieldType)}.{nameof(FieldType.None)}.");
            }

            this.rawValue = new[] { value };
            this.fieldType = fieldType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataValue"/> structure.
        /// </summary>
        /// <param name="value">The value to encapsulate.</param>
        /// <param name="fieldType">The <see cref="FieldType"/> associated with the value.</param>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="fieldType"/> is <see cref="FieldType.None"/>.</exception>
        internal DataValue(short value, FieldType fieldType)
        {
            if (fieldType == FieldType.None)
            {
                throw new InvalidEnumArgumentException($"{nameof(fieldType)} is an uninitialized value of {nameof(FieldType)}.{nameof(FieldType.None)}.");
            }

            // Every numeric constructor stores its value big-endian, so the To methods can read it
            // back with the same converter.
            this.rawValue = BigEndianConverter.GetBytes(value);
            this.fieldType = fieldType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataValue"/> structure.
        /// </summary>
        /// <param name="value">The value to encapsulate.</param>
        /// <param name="fieldType">The <see cref="FieldType"/> associated with the value.</param>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="fieldType"/> is <see cref="FieldType.None"/>.</exception>
        internal DataValue(int value, FieldType fieldType)
        {
            if (fieldType == FieldType.None)
            {
                throw new InvalidEnumArgumentException($"{nameof(fieldType)} is an uninitialized value of {nameof(FieldType)}.{nameof(FieldType.None)}.");
            }

            this.rawValue = BigEndianConverter.GetBytes(value);
            this.fieldType = fieldType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataValue"/> structure.
        /// </summary>
        /// <param name="value">The value to encapsulate.</param>
        /// <param name="fieldType">The <see cref="FieldType"/> associated with the value.</param>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="fieldType"/> is <see cref="FieldType.None"/>.</exception>
        internal DataValue(long value, FieldType fieldType)
        {
            if (fieldType == FieldType.None)
            {
                throw new InvalidEnumArgumentException($"{nameof(fieldType)} is an uninitialized value of {nameof(FieldType)}.{nameof(FieldType.None)}.");
            }

            this.rawValue = BigEndianConverter.GetBytes(value);
            this.fieldType = fieldType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataValue"/> structure.
        /// </summary>
        /// <param name="value">The value to encapsulate.</param>
        /// <param name="fieldType">The <see cref="FieldType"/> associated with the value.</param>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="fieldType"/> is <see cref="FieldType.None"/>.</exception>
        internal DataValue(ushort value, FieldType fieldType)
        {
            if (fieldType == FieldType.None)
            {
                throw new InvalidEnumArgumentException($"{nameof(fieldType)} is an uninitialized value of {nameof(FieldType)}.{nameof(FieldType.None)}.");
            }

            this.rawValue = BigEndianConverter.GetBytes(value);
            this.fieldType = fieldType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataValue"/> structure.
        /// </summary>
        /// <param name="value">The value to encapsulate.</param>
        /// <param name="fieldType">The <see cref="FieldType"/> associated with the value.</param>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="fieldType"/> is <see cref="FieldType.None"/>.</exception>
        internal DataValue(uint value, FieldType fieldType)
        {
            if (fieldType == FieldType.None)
            {
                throw new InvalidEnumArgumentException($"{nameof(fieldType)} is an uninitialized value of {nameof(FieldType)}.{nameof(FieldType.None)}.");
            }

            this.rawValue = BigEndianConverter.GetBytes(value);
            this.fieldType = fieldType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataValue"/> structure.
        /// </summary>
        /// <param name="value">The value to encapsulate.</param>
        /// <param name="fieldType">The <see cref="FieldType"/> associated with the value.</param>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="fieldType"/> is <see cref="FieldType.None"/>.</exception>
        internal DataValue(ulong value, FieldType fieldType)
        {
            if (fieldType == FieldType.None)
            {
                throw new InvalidEnumArgumentException($"{nameof(fieldType)} is an uninitialized value of {nameof(FieldType)}.{nameof(FieldType.None)}.");
            }

            this.rawValue = BigEndianConverter.GetBytes(value);
            this.fieldType = fieldType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataValue"/> structure.
        /// </summary>
        /// <param name="value">The value to encapsulate.</param>
        /// <param name="fieldType">The <see cref="FieldType"/> associated with the value.</param>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="fieldType"/> is <see cref="FieldType.None"/>.</exception>
        internal DataValue(float value, FieldType fieldType)
        {
            if (fieldType == FieldType.None)
            {
                throw new InvalidEnumArgumentException($"{nameof(fieldType)} is an uninitialized value of {nameof(FieldType)}.{nameof(FieldType.None)}.");
            }

            this.rawValue = BigEndianConverter.GetBytes(value);
            this.fieldType = fieldType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataValue"/> structure.
        /// </summary>
        /// <param name="value">The value to encapsulate.</param>
        /// <param name="fieldType">The <see cref="FieldType"/> associated with the value.</param>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="fieldType"/> is <see cref="FieldType.None"/>.</exception>
        internal DataValue(double value, FieldType fieldType)
        {
            if (fieldType == FieldType.None)
            {
                throw new InvalidEnumArgumentException($"{nameof(fieldType)} is an uninitialized value of {nameof(FieldType)}.{nameof(FieldType.None)}.");
            }

            this.rawValue = BigEndianConverter.GetBytes(value);
            this.fieldType = fieldType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataValue"/> structure.
        /// </summary>
        /// <param name="address">The value to encapsulate.</param>
        /// <param name="fieldType">The <see cref="FieldType"/> associated with the value.</param>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="fieldType"/> is <see cref="FieldType.None"/>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="address"/> is <see langword="null"/>.</exception>
        internal DataValue(IPAddress address, FieldType fieldType)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (fieldType == FieldType.None)
            {
                throw new InvalidEnumArgumentException($"{nameof(fieldType)} is an uninitialized value of {nameof(FieldType)}.{nameof(FieldType.None)}.");
            }

            // This gives 4 bytes for IPv4 or 16 for IPv6, the two lengths ToIPAddress accepts.
            this.rawValue = address.GetAddressBytes();
            this.fieldType = fieldType;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataValue"/> structure.
        /// </summary>
        /// <param name="address">The value to encapsulate.</param>
        /// <param name="fieldType">The <see cref="FieldType"/> associated with the value.</param>
        /// <exception cref="ArgumentNullException"><paramref name="address"/> is <see langword="null"/>.</exception>
        /// <exception cref="InvalidEnumArgumentException"><paramref name="fieldType"/> is <see cref="FieldType.None"/>.</exception>
        internal DataValue(MacAddress address, FieldType fieldType)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (fieldType == FieldType.None)
            {
                throw new InvalidEnumArgumentException($"{nameof(fieldType)} is an uninitialized value of {nameof(FieldType)}.{nameof(FieldType.None)}.");
            }

            this.rawValue = address.GetAddressBytes();
            this.fieldType = fieldType;
        }

        /// <summary>
        /// Gets the <see cref="FieldType"/> associated with the value.
        /// </summary>
        [DebuggerNonUserCode]
        public FieldType FieldType => this.fieldType;

        /// <summary>
        /// Gets the type used to encapsulate the value.
        /// </summary>
        /// <remarks>The type depends on the value of the 'Mapping' property
        /// on the <see cref="FieldAttribute"/> associated with the
        /// <see cref="FieldType"/>.</remarks>
        public Type Mapping
        {
            get
            {
                // If a field attribute does not exist for this field type,
                // this is not a standard field and we have no way to map it.

                FieldAttribute attribute;
                // A field type without a FieldAttribute, such as a vendor-specific one, is treated
                // as opaque bytes.
                if (!FieldAttributeCache.TryGetAttribute(this.fieldType, out attribute))
                {
                    return typeof(byte[]);
                }

                return attribute.Mapping;
            }
        }

        /// <summary>
        /// Gets the raw value as an array of bytes in network byte order.
        /// </summary>
        public byte[] RawValue => this.rawValue;

        /// <summary>
        /// Gets a string representing the instance.
        /// </summary>
        /// <returns>
        /// A string representing the instance.
        /// </returns>
        public override string ToString()
        {
            // Attempt to map the field into a native type. If we know
            // about it then the native type will not be a byte array.

            var type = this.Mapping;
            // When the type is unmapped, only the length is shown, because the bytes have no known
            // meaning.
            if (type == typeof(byte[]))
            {
                // If we are talking about the 'type' here, this is a byte array
                // that represents the content of the field (since we do not know).

                if (this.rawValue == null)
                {
                    return "(null)";
                }

                return "byte[" + this.rawValue.Length + "]";
            }

            // Otherwise, we have a native mapping and we
            // can call "ToType" to attempt a reasonable
            // string representation.

            try
            {
                // Enumerations must be converted to their underlying type,
                // because ToType does not handle a conversion to an enumeration.

                if (type.IsEnum)
                {
                    // Convert.ChangeType cannot produce an enum, so the underlying integer is read
                    // first and then named through Enum.Parse.
                    var et = Enum.GetUnderlyingType(type);
                    var value = this.ToType(et, null);

                    // If the number has no named member, Enum.Parse still succeeds and ToString
                    // prints the bare number.
                    return Enum.Parse(type, value.ToString()).ToString();
                }

                if (type == typeof(DateTime))
                {
                    // DateTime values get a fixed format with milliseconds so the text does not
                    // depend on culture settings.
                    return this.ToDateTime(null).ToString("yyyy-MM-dd HH:mm:ss.fff");
                }

                return this.ToType(type, null).ToString();
            }
            catch (InvalidCastException)
            {
                // Only InvalidCastException is caught, because every length and mapping check in
                // this struct throws that type, so a bad width prints as an error instead of
                // throwing.
                return "Error: byte[" + this.rawValue.Length + "]";
            }
        }

        /// <summary>
        /// Returns a <see cref="TypeCode"/> for this instance. This
        /// method always returns <see cref="TypeCode.Object"/>.
        /// </summary>
        /// <returns>The enumerated constant, <see cref="TypeCode.Object"/>.</returns>
        public TypeCode GetTypeCode() => TypeCode.Object;

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// 8-bit unsigned integer.
        /// </summary>
        /// <param name="provider">(Parameter ignored).</param>
        /// <returns>
        /// An 8-bit unsigned integer equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not 1 byte in length.</exception>
        public byte ToByte(IFormatProvider provider)
        {
            if (this.rawValue.Length != 1)
            {
                throw new InvalidCastException("Unsigned byte values must be " + 1 + " byte in length.");
            }

            return this.rawValue[0];
        }

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// 16-bit unsigned integer.
        /// </summary>
        /// <param name="provider">(Parameter ignored).</param>
        /// <returns>
        /// A 16-bit unsigned integer equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not between 1 and 2 bytes in length.</exception>
        public ushort ToUInt16(IFormatProvider provider)
        {
            // Fields shorter than the target type are accepted, so a 1-byte field can be widened
            // into a ushort and a 3-byte field into a uint.
            if (this.rawValue.Length == 0 || this.rawValue.Length > 2)
            {
                throw new InvalidCastException("The data value must be betweem 1 and " + 2 + " bytes in length to convert to an unsigned 16-bit integer.");
            }

            return BigEndianConverter.ToUInt16(this.rawValue);
        }

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// 32-bit unsigned integer.
        /// </summary>
        /// <param name="provider">(Parameter ignored).</param>
        /// <returns>
        /// A 32-bit unsigned integer equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not between 1 and 4 bytes in length.</exception>
        public uint ToUInt32(IFormatProvider provider)
        {
            if (this.rawValue.Length == 0 || this.rawValue.Length > 4)
            {
                throw new InvalidCastException("The data value must be between 1 and " + 4 + " bytes in length to convert to an unsigned 32-bit integer.");
            }

            return BigEndianConverter.ToUInt32(this.rawValue);
        }

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// 64-bit unsigned integer.
        /// </summary>
        /// <param name="provider">(Parameter ignored).</param>
        /// <returns>
        /// A 64-bit unsigned integer equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not between 1 and 8 bytes in length.</exception>
        public ulong ToUInt64(IFormatProvider provider)
        {
            if (this.rawValue.Length == 0 || this.rawValue.Length > 8)
            {
                throw new InvalidCastException("The data value must be betweem 1 and " + 8 + " bytes in length to convert to an unsigned 64-bit integer.");
            }

            return BigEndianConverter.ToUInt64(this.rawValue);
        }

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// 8-bit signed integer.
        /// </summary>
        /// <param name="provider">(Parameter ignored).</param>
        /// <returns>
        /// An 8-bit signed integer equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not 1 byte in length.</exception>
        public sbyte ToSByte(IFormatProvider provider)
        {
            if (this.rawValue.Length != 1)
            {
                throw new InvalidCastException("Signed byte values must be " + 1 + " byte in length.");
            }

            return (sbyte)this.rawValue[0];
        }

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// 16-bit signed integer.
        /// </summary>
        /// <param name="provider">(Parameter ignored).</param>
        /// <returns>
        /// A 16-bit signed integer equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not between 1 and 2 bytes in length.</exception>
        public short ToInt16(IFormatProvider provider)
        {
            // The signed readers accept short fields too, and how the sign of such a field is
            // extended depends on BigEndianConverter.
            if (this.rawValue.Length == 0 || this.rawValue.Length > 2)
            {
                throw new InvalidCastException("The data value must be betweem 1 and " + 2 + " bytes in length to convert to an signed 16-bit integer.");
            }

            return BigEndianConverter.ToInt16(this.rawValue);
        }

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// 32-bit signed integer.
        /// </summary>
        /// <param name="provider">(Parameter ignored).</param>
        /// <returns>
        /// A 32-bit signed integer equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not between
        /// 1 and 4 bytes in length.</exception>
        public int ToInt32(IFormatProvider provider)
        {
            if (this.rawValue.Length == 0 || this.rawValue.Length > 4)
            {
                throw new InvalidCastException("The data value must be betweem 1 and " + 4 + " bytes in length to convert to an signed 32-bit integer.");
            }

            return BigEndianConverter.ToInt32(this.rawValue);
        }

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// 64-bit signed integer.
        /// </summary>
        /// <param name="provider">(Parameter ignored).</param>
        /// <returns>
        /// A 64-bit signed integer equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not between 1 and 8 bytes in length.</exception>
        public long ToInt64(IFormatProvider provider)
        {
            if (this.rawValue.Length == 0 || this.rawValue.Length > 8)
            {
                throw new InvalidCastException("The data value must be betweem 1 and " + 8 + " bytes in length to convert to an signed 64-bit integer.");
            }

            return BigEndianConverter.ToInt64(this.rawValue);
        }

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// single-precision floating-point number.
        /// </summary>
        /// <param name="provider">(Parameter ignored).</param>
        /// <returns>
        /// An single-precision floating-point number equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not 4 bytes in length.</exception>
        public float ToSingle(IFormatProvider provider)
        {
            if (this.rawValue.Length != 4)
            {
                throw new InvalidCastException("The data value must be " + 4 + " bytes in length to convert to a single precision floating point number.");
            }

            return BigEndianConverter.ToSingle(this.rawValue);
        }

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// double-precision floating-point number.
        /// </summary>
        /// <param name="provider">(Parameter ignored).</param>
        /// <returns>
        /// An double-precision floating-point number equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not 4 or 8 bytes in length.</exception>
        public double ToDouble(IFormatProvider provider)
        {
            // A 4-byte float field is accepted here as well as an 8-byte double, which lets a
            // reduced-size float be widened to double.
            if (this.rawValue.Length != 4 && this.rawValue.Length != 8)
            {
                throw new InvalidCastException("The data value must be " + 4 + " or " + 8 + " bytes in length to convert to a double precision floating point number.");
            }

            return BigEndianConverter.ToDouble(this.rawValue);
        }

        /// <summary>
        /// Converts the encapsulated value to an equivalent Boolean value.
        /// </summary>
        /// <param name="provider">(Parameter ignored).</param>
        /// <returns>
        /// A Boolean value equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not 1 byte in length.</exception>
        public bool ToBoolean(IFormatProvider provider)
        {
            if (this.rawValue.Length != 1)
            {
                throw new InvalidCastException("Boolean values must be " + 1 + " byte in length.");
            }

            // Any byte other than 1 or 2, including 0, is rejected, which keeps this method the
            // exact reverse of the bool constructor.
            switch (this.rawValue[0])
            {
                case 0x01:
                    return true;
                case 0x02:
                    return false;
                default:
                    throw new InvalidCastException("Boolean values must be 1 (true) or 2 (false). The value is invalid: " + this.rawValue[0]);
            }
        }

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// Unicode character string.
        /// </summary>
        /// <param name="provider">(Parameter ignored).</param>
        /// <returns>
        /// A Unicode character string equivalent to the encapsulated value.
        /// </returns>
        public string ToString(IFormatProvider provider) =>
            Encoding.UTF8
                .GetString(this.rawValue)
                .TrimEnd('\0');

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// <see cref="DateTime"/>.
        /// </summary>
        /// <param name="provider">(Parameter ignored).</param>
        /// <returns>
        /// A <see cref="DateTime"/> equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The encapsulated <see cref="DataValue"/> is not
        /// actually mapped to a <see cref="DateTime"/>.</exception>
        public DateTime ToDateTime(IFormatProvider provider)
        {
            FieldAttribute attribute;
            if (!FieldAttributeCache.TryGetAttribute(this.FieldType, out attribute))
            {
                throw new InvalidCastException("The DataValue does not contain the FieldAttribute required for conversion to a DateTime.");
            }

            if (attribute.Mapping != typeof(DateTime))
            {
                throw new InvalidCastException("The DataValue cannot be cast to a DateTime because its mapping is not of type 'DateTime'.");
            }

            // Each unit needs its own width and epoch handling, so any unit not listed here has no
            // DateTime conversion.
            switch (attribute.Units)
            {
                case Units.Seconds:
                    return ToDateTimeFromSeconds();

                case Units.Milliseconds:
                    return ToDateTimeFromMilliseconds();

                case Units.Microseconds:
                    return ToDateTimeFromMicroSeconds();

                case Units.Nanoseconds:
                    return this.ToDateTimeFromNanoSeconds();

                default:
                    throw new InvalidCastException("The DataValue cannot be cast to a DateTime because its field type does not specify a unit of time.");
            }
        }

        /// <summary>
        /// Converts the encapsulated value to an equivalent <see cref="Type"/>.
        /// </summary>
        /// <param name="conversionType">The type to convert to.</param>
        /// <param name="provider">(Parameter ignored).</param>
        /// <returns>An object equivalent to the encapsulated value.</returns>
        /// <exception cref="InvalidCastException">The encapsulated data cannot be converted to the
        /// the requested type.</exception>
        public object ToType(Type conversionType, IFormatProvider provider)
        {
            // These types are handled before Convert.ChangeType because it cannot produce them
            // from an IConvertible.
            if (conversionType == typeof(ApplicationIdentifier))
            {
                return this.ToApplicationIdentifier();
            }

            if (conversionType == typeof(IPAddress))
            {
                return this.ToIPAddress();
            }

            if (conversionType == typeof(MacAddress))
            {
                return this.ToMacAddress();
            }

            if (conversionType == typeof(TimeSpan))
            {
                return this.ToTimeSpan();
            }

            if (conversionType == typeof(byte[]))
            {
                return this.ToOctets();
            }

            // Convert.ChangeType passes the call back to the matching To method on this struct,
            // such as ToUInt32 for typeof(uint).
            return Convert.ChangeType(this, conversionType);
        }

        /// <summary>
        /// Converts the encapsulated value to an equivalent Unicode
        /// character. This methd is not supported. It always throws.
        /// </summary>
        /// <param name="provider">(Parameter ignored).</param>
        /// <returns>
        /// (Return value ignored).
        /// </returns>
        /// <exception cref="NotSupportedException">This method is not supported. It always throws.</exception>
        public char ToChar(IFormatProvider provider) =>
            throw new NotSupportedException("A DataValue cannot be converted to a char.");

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// decimal number. This method is not supported. It always throws.
        /// </summary>
        /// <param name="provider">(Parameter ignored).</param>
        /// <returns>
        /// (Return value ignored).
        /// </returns>
        /// <exception cref="NotSupportedException">This method is not supported. It always throws.</exception>
        public decimal ToDecimal(IFormatProvider provider) =>
            throw new NotSupportedException("A DataValue cannot be converted to a decimal.");

        /// <summary>
        /// Converts the encapsulated value to an <see cref="IPAddress"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="IPAddress"/> equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not 4 or 16 bytes in length.</exception>
        public IPAddress ToIPAddress()
        {
            if (this.rawValue.Length != IPv4AddressLength && this.rawValue.Length != IPv6AddressLength)
            {
                throw new InvalidCastException("IP address values must be " + IPv4AddressLength + " or " + IPv6AddressLength + " bytes in length.");
            }

            return new IPAddress(this.rawValue);
        }

        /// <summary>
        /// Converts the encapsulated value to an <see cref="ApplicationIdentifier"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="ApplicationIdentifier"/> equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not a valid application identifier.</exception>
        public ApplicationIdentifier ToApplicationIdentifier()
        {
            try
            {
                // Every failure from the ApplicationIdentifier constructor is wrapped, so callers
                // only ever see InvalidCastException.
                return new ApplicationIdentifier(this.rawValue);
            }
            catch (Exception ex)
            {
                throw new InvalidCastException("The datavalue does not represent a valid application identifier.", ex);
            }
        }

        /// <summary>
        /// Converts the encapsulated value to an <see cref="MacAddress"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="MacAddress"/> equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not six bytes in length.</exception>
        public MacAddress ToMacAddress()
        {
            if (this.rawValue.Length != MacAddressEui48Length)
            {
                throw new InvalidCastException("MAC address values must be " + MacAddressEui48Length + " bytes in length.");
            }

            return new MacAddress(this.rawValue);
        }

        /// <summary>
        /// Converts the encapsulated value to a copy of the
        /// raw byte array.
        /// </summary>
        /// <returns>
        /// A copy of the raw byte array.
        /// </returns>
        public byte[] ToOctets()
        {
            var dest = new byte[this.rawValue.Length];
            // An empty field yields a new empty array and never the stored instance, so callers
            // cannot change the internal bytes.
            if (this.rawValue.Length == 0)
            {
                return dest;
            }

            Array.Copy(this.rawValue, dest, this.rawValue.Length);
            return dest;
        }

        /// <summary>
        /// The value is read as an unsigned integer of 1 to 8 bytes and then scaled by the field's
        /// units, for example 1500 milliseconds becoming 1.5 seconds.
        /// </summary>
        public TimeSpan ToTimeSpan()
        {
            FieldAttribute attribute;
            if (!FieldAttributeCache.TryGetAttribute(this.FieldType, out attribute))
            {
                throw new InvalidCastException("The DataValue does not contain the FieldAttribute required for conversion to a TimeSpan.");
            }

            if (attribute.Mapping != typeof(TimeSpan))
            {
                throw new InvalidCastException("The DataValue cannot be cast to a TimeSpan because its mapping is not of type 'TimeSpan'.");
            }

            // Converting to double can lose precision above 2^53, but this only affects the very
            // largest counts.
            var value = (double)this.ToUInt64(null);

            switch (attribute.Units)
            {
                case Units.Seconds:

                    // The range check comes before the conversion so an overflow surfaces as
                    // InvalidCastException instead of OverflowException.
                    if (value > maxTimeSpanSeconds)
                    {
                        throw new InvalidCastException("The DataValue would exceed the range of a TimeSpan: " + value + " seconds.");
                    }

                    return TimeSpan.FromSeconds(value);

                case Units.Milliseconds:

                    if (value > maxTimeSpanMilliseconds)
                    {
                        throw new InvalidCastException("The DataValue would exceed the range of a TimeSpan: " + value + " milliseconds.");
                    }

                    return TimeSpan.FromMilliseconds(value);

                case Units.Microseconds:

                    // Dividing into milliseconds keeps the smaller units inside the range of
                    // FromMilliseconds, for example 2500 microseconds becoming 2.5 milliseconds.
                    return TimeSpan.FromMilliseconds(value / MicrosecondsPerMillisecond);

                case Units.Nanoseconds:

                    return TimeSpan.FromMilliseconds(value / NanosecondsPerMillisecond);

                default:
                    throw new InvalidCastException("The DataValue cannot be cast to a TimeSpan because its field type does not specify a unit of time.");
            }
        }

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// 8-bit unsigned integer.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <returns>
        /// An 8-bit unsigned integer equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not 1 byte in length.</exception>
        public static explicit operator byte(DataValue value) => value.ToByte(null);

        /// <summary>
        /// Converts the encapsulated value to an equivalent Unicode
        /// character. This operator is not supported. It always throws.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <exception cref="InvalidCastException">This operator is not supported. It always throws.</exception>
        public static explicit operator char(DataValue value) => throw new InvalidCastException("DataValue cannot be cast to char.");

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// 16-bit unsigned integer.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <returns>
        /// A 16-bit unsigned integer equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not between 1 and 2 bytes in length.</exception>
        public static explicit operator ushort(DataValue value) => value.ToUInt16(null);

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// 32-bit unsigned integer.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <returns>
        /// A 32-bit unsigned integer equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not between 1 and 4 bytes in length.</exception>
        public static explicit operator uint(DataValue value) => value.ToUInt32(null);

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// 64-bit unsigned integer.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <returns>
        /// A 64-bit unsigned integer equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not between 1 and 8 bytes in length.</exception>
        public static explicit operator ulong(DataValue value) => value.ToUInt64(null);

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// 8-bit signed integer.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <returns>
        /// An 8-bit signed integer equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not 1 byte in length.</exception>
        public static explicit operator sbyte(DataValue value) => value.ToSByte(null);

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// 16-bit signed integer.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <returns>
        /// A 16-bit signed integer equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not between 1 and 2 bytes in length.</exception>
        public static explicit operator short(DataValue value) => value.ToInt16(null);

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// 32-bit signed integer.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <returns>
        /// A 32-bit signed integer equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not between
        /// 1 and 4 bytes in length.</exception>
        public static explicit operator int(DataValue value) => value.ToInt32(null);

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// 64-bit signed integer.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <returns>
        /// A 64-bit signed integer equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not between 1 and 8 bytes in length.</exception>
        public static explicit operator long(DataValue value) => value.ToInt64(null);

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// single-precision floating-point number.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <returns>
        /// An single-precision floating-point number equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not 4 bytes in length.</exception>
        public static explicit operator float(DataValue value) => value.ToSingle(null);

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// double-precision floating-point number.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <returns>
        /// An double-precision floating-point number equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not 4 or 8 bytes in length.</exception>
        public static explicit operator double(DataValue value) => value.ToDouble(null);

        /// <summary>
        /// Converts the encapsulated value to an equivalent Boolean value.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <returns>
        /// A Boolean value equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not 1 byte in length.</exception>
        public static explicit operator bool(DataValue value) => value.ToBoolean(null);

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// <see cref="DateTime"/>.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <returns>
        /// A <see cref="DateTime"/> equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The encapsulated <see cref="DataValue"/> is not
        /// actually mapped to a <see cref="DateTime"/>.</exception>
        public static explicit operator DateTime(DataValue value) => value.ToDateTime(null);

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// <see cref="TimeSpan"/>.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <returns>
        /// A <see cref="TimeSpan"/> equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The encapsulated <see cref="DataValue"/> is not
        /// actually mapped to a <see cref="TimeSpan"/>.</exception>
        public static explicit operator TimeSpan(DataValue value) => value.ToTimeSpan();

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// <see cref="MacAddress"/>.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <returns>
        /// An <see cref="MacAddress"/> equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not six bytes in length.</exception>
        public static explicit operator MacAddress(DataValue value) => value.ToMacAddress();

        /// <summary>
        /// Converts the encapsulated value to a copy of the
        /// raw byte array.
        /// </summary>
        /// <returns>
        /// A copy of the raw byte array.
        /// </returns>
        public static explicit operator byte[](DataValue value) => value.ToOctets();

        /// <summary>
        /// Converts the encapsulated value to an equivalent
        /// Unicode character string.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <returns>
        /// A Unicode character string equivalent to the encapsulated value.
        /// </returns>
        public static explicit operator string(DataValue value) => value.ToString(null);

        /// <summary>
        /// Converts the encapsulated value to an <see cref="IPAddress"/>.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <returns>
        /// An <see cref="IPAddress"/> equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not 4 or 16 bytes in length.</exception>
        public static explicit operator IPAddress(DataValue value) => value.ToIPAddress();

        /// <summary>
        /// Converts the encapsulated value to an <see cref="ApplicationIdentifier"/>.
        /// </summary>
        /// <param name="value">The value to cast.</param>
        /// <returns>
        /// An <see cref="ApplicationIdentifier"/> equivalent to the encapsulated value.
        /// </returns>
        /// <exception cref="InvalidCastException">The raw value is not a valid application identifier.</exception>
        public static explicit operator ApplicationIdentifier(DataValue value) => value.ToApplicationIdentifier();

        private DateTime ToDateTimeFromSeconds()
        {
            // Second-based timestamps must be exactly 32 bits, even though ToUInt32 also accepts
            // shorter fields.
            if (this.rawValue.Length != 4)
            {
                throw new InvalidCastException("The raw value must be a 32-bit integer.");
            }

            var seconds = this.ToUInt32(null);
            // The largest 32-bit value is about 136 years after 1970, which always fits in a
            // DateTime, so no range check is needed here.
            return Epoch.Unix.AddSeconds(seconds);
        }

        private DateTime ToDateTimeFromMilliseconds()
        {
            // Millisecond timestamps must be a full 64 bits wide.
            if (this.rawValue.Length != 8)
            {
                throw new InvalidCastException("The raw value must be a 64-bit integer.");
            }

            var milliseconds = this.ToUInt64(null);

            // A 64-bit millisecond count can pass DateTime's upper limit, so it is checked against
            // the precomputed maximum before adding.
            if (milliseconds > DataValue.maxDateTimeMilliseconds)
            {
                throw new InvalidCastException("The DataValue would exceed the range of a DateTime: " + milliseconds);
            }

            return Epoch.Unix.AddMilliseconds(milliseconds);
        }

        private DateTime ToDateTimeFromMicroSeconds()
        {
            throw new InvalidCastException(
                "Cannot convert a 'dateTimeMicroseconds' value to a DateTime.",
                new NotSupportedException("Conversion not supported."));
        }

        private DateTime ToDateTimeFromNanoSeconds()
        {
            if (this.rawValue.Length != 8)
            {
                throw new InvalidCastException("dateTimeNanoSecond values require " + 8 + " bytes.");
            }

            throw new InvalidCastException(
                "Cannot convert a 'dateTimeMicroseconds' value to a DateTime.",
                new NotSupportedException("Conversion not supported."));
        }
    }
}
