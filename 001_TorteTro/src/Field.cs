namespace TorteTro
{
    using System.ComponentModel;
    using System.Diagnostics;

    /// <summary>
    /// Represents a field in a template.
    /// </summary>
    [DebuggerDisplay("Type: {FieldType} Length: {Length}")]
    public sealed class Field
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Field"/> class.
        /// </summary>
        /// <param name="fieldType">Field type.</param>
        /// <param name="length">Field length in bytes.</param>
        internal Field(FieldType fieldType, ushort length)
            : this(fieldType, length, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Field"/> class.
        /// </summary>
        /// <param name="fieldType">Field type.</param>
        /// <param name="length">Field length in bytes.</param>
        /// <param name="enterpriseNumber">Vendor enterprise number.</param>
        internal Field(FieldType fieldType, ushort length, uint enterpriseNumber)
        {
            // A field must identify its information type, so the uninitialized value is refused
            // here just as DataValue refuses it.
            if (fieldType == FieldType.None)
            {
                throw new InvalidEnumArgumentException($"{nameof(fieldType)} cannot be uninitialized value {nameof(FieldType)}.{nameof(FieldType.None)}.");
            }

            this.FieldType = fieldType;
            this.Length = length;
            // The single-argument constructor passes zero here, which is how a standard field with
            // no vendor enterprise number is marked.
            this.EnterpriseNumber = enterpriseNumber;
        }

        /// <summary>
        /// Gets the vendor enterprise number or zero if not applicable.
        /// </summary>
        public uint EnterpriseNumber { get; private set; }

        /// <summary>
        /// Gets the field type, which identifies the information type.
        /// </summary>
        /// <value>The field type identifier.</value>
        public FieldType FieldType { get; private set; }

        /// <summary>
        /// Gets the encoded length of the field.
        /// </summary>
        /// <value>The encoded length of the field.</value>
        public ushort Length { get; private set; }
    }
}
