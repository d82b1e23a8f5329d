using System.Collections.Generic;

namespace TorteTro
{
	/// <summary>
	/// Represents a template of data fields that are present in data flow sets.
	/// </summary>
	public sealed class DataTemplate : Template
    {
        private readonly int length;

        /// <summary>
        /// Creates a new instance of the <see cref="DataTemplate" /> class.
        /// </summary>
        /// <param name="id">The template ID.</param>
        /// <param name="fields">A collection of fields that compose the template.</param>
        public DataTemplate(ushort id, IList<Field> fields)
            : base(id, fields)
        {
            // The length is computed once from the fields given here, as the sum of their lengths,
            // so 4 + 4 + 2 = 10. An empty list gives 0, which makes the data flow set reader's
            // modulo throw.
            foreach (var field in fields)
            {
                length += field.Length;
            }
        }

        /// <summary>
        /// Gets the length of the template in bytes.
        /// </summary>
        public override int Length
        {
            get { return length; }
        }
    }
}
