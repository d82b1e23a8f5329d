/*
 * Property or field attribute holding a read-only display name string. The constructor sets it and
 * the setter can change it.
 */
using System;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class ReadOnlyDisplayNameAttribute : Attribute
    {
        public string ReadOnlyDisplayName { get; set; }

        public ReadOnlyDisplayNameAttribute(string readOnlyDisplayName)
        {
            ReadOnlyDisplayName = readOnlyDisplayName;
        }
    }
}
