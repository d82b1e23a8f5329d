/*
 * Wraps an options template and exposes its ID, scope and fields, copying the fields into an array
 * once at construction so they show as a plain list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TorteTro;
using TorteTro.Debugging;

namespace TorteTro.Debugging
{
    internal class OptionsTemplateDebuggerProxy
    {
        private readonly OptionsTemplate optionsTemplate;
        private readonly Field[] fields;

        public OptionsTemplateDebuggerProxy(OptionsTemplate optionsTemplate)
        {
            this.optionsTemplate = optionsTemplate;
            // With zero fields the copy is skipped and the array stays empty, never null.
            fields = new Field[optionsTemplate.Fields.Count];
            if (optionsTemplate.Fields.Count > 0)
                optionsTemplate.Fields.CopyTo(fields, 0);
        }

        public ushort Id => optionsTemplate.Id;

        public OptionScopeCollection Scope => optionsTemplate.Scope;

        /// <summary>
        /// The debugger summarizes this array as its length, e.g. "Count=3".
        /// </summary>
        [DebuggerDisplay("Count={fields.Length}")]
        public Field[] Fields => fields;
    }
}
