namespace TorteTro
{
    using System;

    /// <summary>
    /// Represents attribution used to annotate a field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class FieldAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the value that describes
        /// how this attribute is represented as a
        /// native type.
        /// </summary>
        public Type Mapping { get; set; }

        /// <summary>
        /// Gets or sets the units of
        /// measurement for this attribute.
        /// </summary>
        public Units Units { get; set; }
    }
}
