/*
 * Property attribute holding a warning text string, which is set through the constructor.
 */
using System;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class WarningTextAttribute : Attribute
    {
        public string WarningText { get; set; }

        public WarningTextAttribute(string warningText)
        {
            WarningText = warningText;
        }
    }
}
