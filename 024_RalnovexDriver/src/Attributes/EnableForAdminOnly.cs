/*
 * Marker attribute without data, allowed on fields, enums, classes and properties.
 */
using System;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Enum | AttributeTargets.Class | AttributeTargets.Property)]
    [MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
    public class EnableForAdminOnly : Attribute { }
}
