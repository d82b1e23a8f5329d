/*
 * Property attribute whose Editable and AutoTrim values are fixed at construction. Editable
 * defaults to Create | Update and AutoTrim defaults to true.
 */
using System;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class UserConfiguredAttribute : Attribute
    {
        public UserConfiguredAttribute(Editable editable = Editable.Create | Editable.Update, bool autoTrim = true)
        {
            AutoTrim = autoTrim;
            Editable = editable;
        }

        public bool AutoTrim { get; }

        public Editable Editable { get; }
    }
}
