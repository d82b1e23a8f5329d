/*
 * Attribute for fields, properties or classes that stores a local parameter name exactly as passed
 * to its constructor.
 */
using System;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public class HideOnLocalParameterAttribute : Attribute
    {
        public string LocalParameterName { get;  set; }

        public HideOnLocalParameterAttribute(string localParameterName)
        {
            LocalParameterName = localParameterName;
        }
    }
}
