/*
 * Marker attribute for assemblies that carries no data.
 */
using System;
using JetBrains.Annotations;

namespace Ralnovex.Driver.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly)]
    [MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
    public class DriverAttribute : Attribute
    {
    }
}
