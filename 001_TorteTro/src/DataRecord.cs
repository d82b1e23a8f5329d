using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace TorteTro
{
	/// <summary>
	/// Represents a collection of data values read from a data flow set.
	/// </summary>
	public sealed class DataRecord : ReadOnlyCollection<DataValue>
    {
        /// <summary>
        /// Built on the first lookup by field type, so records read only by index never build it.
        /// Lazy&lt;T&gt; defaults to thread-safe, one-time initialization.
        /// </summary>
        private readonly Lazy<Dictionary<FieldType, DataValue>> values;

        internal DataRecord(IList<DataValue> list) : base(list)
        {
            this.values = new Lazy<Dictionary<FieldType, DataValue>>(() =>
                {
                    var dictionary = new Dictionary<FieldType, DataValue>(list.Count);

                    for (int i = 0; i < list.Count; i++)
                    {
                        var value = list[i];
                        // A duplicate field type overwrites the earlier entry, so lookups by type
                        // see the last occurrence while index access sees them all.
                        dictionary[value.FieldType] = value;
                    }

                    return dictionary;
                });
        }

        /// <summary>
        /// Gets the value at the specified <paramref name="index" />.
        /// </summary>
        /// <param name="index">The index.</param>
        public new DataValue this[int index]
        {
            get { return base[index]; }
        }

        /// <summary>
        /// Gets the specified field value.
        /// </summary>
        /// <param name="fieldType">Type of the field.</param>
        /// <exception cref="System.ComponentModel.InvalidEnumArgumentException"><paramref name="fieldType"/> is <see cref="FieldType.None"/>.</exception>
        /// <exception cref="KeyNotFoundException">No field value with the specified <paramref name="fieldType"/>.</exception>
        public DataValue this[FieldType fieldType]
        {
            get
            {
                // None is rejected up front. Any other missing type throws KeyNotFoundException
                // from the dictionary.
                if (fieldType == FieldType.None) throw new InvalidEnumArgumentException("FieldType.None is not a valid field type.");

                return values.Value[fieldType];
            }
        }

        /// <summary>
        /// Attempts to get the value of the specified field without throwing an exception if it is not found.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        /// <returns><see langword="true"/> if the value was found, otherwise <see langword="false"/>.</returns>
        public bool TryGetValue(FieldType field, out DataValue value)
        {
            DataValue foundValue;
            // Unlike the indexer, this does not reject FieldType.None; it is looked up like any
            // other key.
            if (!values.Value.TryGetValue(field, out foundValue))
            {
                value = default(DataValue);
                return false;
            }

            value = foundValue;
            return true;
        }

        /// <summary>
        /// Attempts to get the value of the specified field without throwing an exception if it is not found.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="value">The value.</param>
        /// <typeparam name="T">The type of the underlying value.</typeparam>
        /// <remarks>
        /// Except in a few cases, field values are of type <see cref="Byte" />, <see cref="UInt16" />, <see cref="UInt32" />, <see cref="UInt64" />,
        /// <see cref="Byte" />, <see cref="Single" />, <see cref="Double" />, <see cref="DateTimeOffset" />, <see cref="System.Net.IPAddress" />, <see cref="MacAddress" />
        /// or <see cref="ApplicationIdentifier" />.
        /// </remarks>
        /// <returns><see langword="true"/> if the value was found and successfully converted, otherwise <see langword="false"/>.</returns>
        /// <exception cref="InvalidCastException"><typeparamref name="T" /> is not one of the supported types.</exception>
        public bool TryGetValue<T>(FieldType field, out T value)
        {
            // Returns false only when the field is missing. Conversion errors from ToType
            // propagate rather than being reported as false.
            DataValue untypedValue;
            if (!values.Value.TryGetValue(field, out untypedValue))
            {
                value = default(T);
                return false;
            }

            // perform the cast - this might throw an InvalidCastException
            var conversionResult = untypedValue.ToType(typeof (T), null);
            value = (T)conversionResult;

            return true;
        }
    }
}
