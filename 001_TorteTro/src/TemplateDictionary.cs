using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace TorteTro
{
    /// <summary>
    /// Keyed by the template ID. Stores a collection of templates.
    /// </summary>
    [Serializable]
    public sealed class TemplateDictionary : Dictionary<Int32, Template>
    {
        /// <summary>
        /// Initializes a new instance of TemplateDictionary class.
        /// </summary>
        public TemplateDictionary() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of TemplateDictionary class.
        /// </summary>
        /// <param name="info"><see cref="SerializationInfo"/></param>
        /// <param name="context"><see cref="StreamingContext"/></param>
        private TemplateDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

}
