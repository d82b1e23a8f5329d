using System;
using System.Collections.Generic;

namespace TorteTro
{
    /// <summary>
    /// Represents a template flow set.
    /// </summary>
    public sealed class TemplateFlowSet : FlowSet<Template>
    {
        /// <summary>
        /// Initializes a new instance of TemplateFlowSet class.
        /// </summary>
        /// <param name="header">The <see cref="FlowSetHeader"/>.</param>
        /// <param name="list">A collection of templates.</param>
        internal TemplateFlowSet(FlowSetHeader header, IList<Template> list) : base(header, list)
        {
            // Only template-type headers are accepted; options template sets use their own flowset
            // class, which Parser handles separately.
            if (header.FlowSetType != FlowSetType.Template)
            {
                throw new ArgumentException("header.FlowSetType is not 'FlowSetType.Template'.");
            }
        }
    }
}
