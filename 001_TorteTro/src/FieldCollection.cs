namespace TorteTro
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    /// Represents a collection of template fields.
    /// </summary>
    public sealed class FieldCollection : ReadOnlyCollection<Field>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FieldCollection"/> class.
        /// </summary>
        /// <param name="list">The list of fields to wrap.</param>
        public FieldCollection(IList<Field> list)
            : base(list)
        {
        }
    }
}
