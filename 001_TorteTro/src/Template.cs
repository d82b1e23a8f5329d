using System;
using System.Diagnostics;
using System.Collections.Generic;

namespace TorteTro
{
    /// <summary>
    /// Represents a Netflow template.
    /// </summary>
    [DebuggerDisplay("ID: {Id} Count: {Fields.Count}")]
    public abstract class Template
    {
        /// <summary>
        /// The minimum value for a data template ID.
        /// </summary>
        public const int MinimumTemplateId = 256;

        /// <summary>
        /// Initializes a new instance of Template class.
        /// </summary>
        /// <param name="id">The template ID.</param>
        /// <param name="fields">The collection of template fields.</param>
        internal Template(UInt16 id, IList<Field> fields)
        {
            // Data flowsets are matched only for IDs of 256 or more, so a lower ID could never be
            // referenced by data. Example: 255 throws, 256 is accepted.
            if (id < MinimumTemplateId)
            {
                throw new ArgumentOutOfRangeException("id", "A template ID must be >= " + MinimumTemplateId);
            }

            if (fields == null)
            {
                throw new ArgumentNullException("fields");
            }

            this.Id = id;
            this.Fields = new FieldCollection(fields);
            // Each template starts with its own empty Tags set, never shared with another
            // template.
            this.Tags = new HashSet<object>();
        }


        /// <summary>
        /// Gets the number of bytes required to represent the fields in a record 
        /// that uses this template.
        /// </summary>
        public abstract Int32 Length{ get; }

        /// <summary>
        /// Gets the template fields.
        /// </summary>
        public FieldCollection Fields
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the template ID.
        /// </summary>
        public UInt16 Id
        {
            get;
            private set;
        }

        public HashSet<Object> Tags
        {
            get;
            private set;
        }

    }
}
