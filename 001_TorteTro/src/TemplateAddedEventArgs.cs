using System;

namespace TorteTro
{
    /// <summary>
    /// Provides information about a template that is ready to be added to the template collection.
    /// </summary>
    public sealed class TemplateAddedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of TemplateAddedEventArgs class.
        /// </summary>
        /// <param name="template"><see cref="Template"/></param>
        internal TemplateAddedEventArgs(Template template)
        {
            // Null is rejected here, so TemplateAdded handlers always receive a template.
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }
            this.Template = template;
        }

        /// <summary>
        /// Gets the data template.
        /// </summary>
        public Template Template
        {
            get;
            private set;
        }
    }

}
