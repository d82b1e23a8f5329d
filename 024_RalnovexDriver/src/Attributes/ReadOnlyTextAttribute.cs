/*
 * Field or property attribute holding a read-only text string given to its constructor.
 */
using System;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    [UsedImplicitlyAttribute(ImplicitUseTargetFlags.WithMembers)]
    public class ReadOnlyTextAttribute : Attribute
    {
        public string ReadOnlyText { get; set; }

        public ReadOnlyTextAttribute(string readOnlyText)
        {
            ReadOnlyText = readOnlyText;
        }
    }
}
